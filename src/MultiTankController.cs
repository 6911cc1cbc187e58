/*
 * Extends a tank with ordered stages of weapons, only one of which is active at a time. Update
 * moves to the next stage once every weapon of the current stage has zero lives, and the tank
 * itself can only be killed after the last stage. Health shown to the player is the tank's own
 * life plus the lives of weapons in stages that can be beaten, so GetHPRate drops as stage weapons
 * are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MultiTankController: TankController {
	[System.Serializable]
	public class Stage
	{
		/// <summary>
		/// Each stage becomes beatable only if all its weapons carried an enabled collider when
		/// Start marked them.
		/// </summary>
		public List<EnemyWeapon> weapons;
		[HideInInspector]
		public bool beatable =false;
	}
	
	public List<Stage> Stages = new List<Stage>();
	public float fullLife;
	public float currentFullLife;
	private int active_stage = 0;
	private int save_active_stage;

	protected override void Start ()
	{
		base.Start();
		// Stage 0 is shown and every later stage hidden; all are checked for beatability here.
		SetStageActive(0,true,true);
		for (int i=1;i<Stages.Count;i++)
			SetStageActive(i,false,true);
	}

	/// <summary>
	/// Non-beatable stages add no life, since their weapons can never be destroyed.
	/// </summary>
	float GetTotalLife()
	{
		float totalLife = life;
		for (int i=0;i<Stages.Count;i++)
		{
			if (!Stages[i].beatable)
				continue;
			for (int j=0;j<Stages[i].weapons.Count;j++)
			{
				totalLife+=Stages[i].weapons[j].lives;
			}
		}
		return totalLife;
	}

	void SetStageActive(int stage,bool value,bool set_beatable=false)
	{
		if (stage>=Stages.Count)
			return;
		if (set_beatable)
			Stages[stage].beatable =true;
		for (int j=0;j<Stages[stage].weapons.Count;j++)
		{

			// Hides or shows the weapon's parent object, not the weapon alone.
			Stages[stage].weapons[j].transform.parent.gameObject.SetActive(value);

			Collider coll = Stages[stage].weapons[j].GetComponent<Collider>();

			if (set_beatable)
			{
				if (!coll || !coll.enabled)
					Stages[stage].beatable=false;
			}
		

		}
	}
	

	/// <summary>
	/// Returns true for a beatable stage whose weapons all have zero lives, which includes a
	/// beatable stage with no weapons.
	/// </summary>
	bool IsStageBeaten(int stage)
	{
		if (stage>=Stages.Count)
			return false;
		if(!Stages[stage].beatable)
			return false;
		for (int j=0;j<Stages[stage].weapons.Count;j++)
		{
			if (Stages[stage].weapons[j].lives!=0)
				return false;
		}
		return true;

	}
	protected override void Awake ()
	{
		base.Awake();
	}
	protected override void Update ()
	{
		base.Update();
		// fullLife is captured on the first Update while it is zero, after Start has set beatable
		// flags.
		if (fullLife==0)
			fullLife = GetTotalLife();
		if (IsStageBeaten(active_stage))
		{
			SetStageActive(active_stage,false);
			attackStarted = false;
			// active_stage may reach Stages.Count here; SetStageActive and the attack code then do
			// nothing.
			SetStageActive(++active_stage,true);
		}
		currentFullLife = GetTotalLife();
	}

	/// <summary>
	/// Life is clamped at zero before the base handling runs.
	/// </summary>
	protected override void OnTriggerEnter(Collider other){
		if (other.gameObject.tag == "Projectile")
		{
			var ammo = other.gameObject.GetComponent<Ammo>();
			life-=ammo.damage;
			if (life<0)
				life=0;
			
		}
		base.OnTriggerEnter(other);
		
	}



	public override System.Collections.IEnumerator AttackHeli(bool attack){
		if (Mathf.Abs(transform.position.z)>15)
		{
			// delay for the intro
			yield return new WaitForSeconds(0.5f);
		}


		if (attack) {
			if (!attackStarted && active_stage<Stages.Count) {
				
				for (int j=0;j<Stages[active_stage].weapons.Count; j++)
				{
					Stages[active_stage].weapons[j].Activate(true);
				}
				attackStarted = true;
			}
		}
		else {
			attackStarted = false;
			if (active_stage<Stages.Count)
			{
				for (int j=0;j<Stages[active_stage].weapons.Count;j++)
				{
					Stages[active_stage].weapons[j].Activate(false);
				}
			}
			go = (myConvoj)? go : 0;
			yield return new WaitForSeconds(5);
		}
	}

	public override bool SetShootTarget(GameObject target,float d)
	{
		if (base.SetShootTarget(target,d))
		{
			// Having no armed stage turns the attack off and reports the target as not taken.
			if (active_stage>=Stages.Count || Stages[active_stage].weapons.Count==0)
			{
				StartCoroutine(AttackHeli(false));	
				return false;
			}
			if (active_stage<Stages.Count)
			{
				for (int k=0;k<Stages[active_stage].weapons.Count;k++)
				{
					Stages[active_stage].weapons[k].SetTarget(target);
				}
			}
			if (target == null)
			{
				StartCoroutine(AttackHeli(false));
				
			}
			else { 
				StartCoroutine(AttackHeli(true));
			}
			return true;
		}
		return false;
	}



	/// <summary>
	/// Kill is ignored until AllStagesBeaten, so hits while stages remain do nothing.
	/// </summary>
	protected override void KillTank()
	{
		if (AllStagesBeaten())
		{
		if (active_stage<Stages.Count)
		{
			for (int j=0;j<Stages[active_stage].weapons.Count;j++)
			{
				Stages[active_stage].weapons[j].DestroyWeapon();
			}
		}
		base.KillTank();
		PluginManager.social.ReportAchievement(eAchievement.Desrtoy50OfEveryEnemy, 1);
		}
	}

	public override void AddDamage(float value){
		life +=value;
		if (life<0)
			life=0;
	}

	/// <summary>
	/// True once past the last stage, or when sitting on a last stage that cannot be beaten.
	/// </summary>
	public bool AllStagesBeaten()
	{
		return ((active_stage==Stages.Count) || 
			((active_stage+1==Stages.Count) && (!Stages[active_stage].beatable)));
	}
	/// <summary>
	/// E.g. fullLife 300 and currentFullLife 150 gives 0.5.
	/// </summary>
	public override float GetHPRate()
	{
		return currentFullLife/fullLife;
	}
	protected override void Save()
	{
		base.Save();
		save_active_stage = active_stage;
	}

	protected override void Reset()
	{
		base.Reset();
		// Switching only when the stage changed avoids re-showing the active stage; beatable flags
		// stay as they are.
		if (active_stage!=save_active_stage)
		{
			SetStageActive(active_stage,false);
			active_stage = save_active_stage;
			attackStarted = false;
			SetStageActive(active_stage,true);

		}
	}
}
