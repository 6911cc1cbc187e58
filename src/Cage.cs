/*
 * Models a destructible enemy cage. Projectile triggers reduce its life, and the first time life
 * reaches zero the held soldiers are released, the intact model is swapped for the wreck, and
 * every GameManager weapon aiming at it confirms the kill. Save and Reset snapshot and restore
 * this state, including radar registration and whether the collector is active.
 */
using UnityEngine;


public class Cage : SaveableObject 
{
    public SoldierCollector collector;
    public float life;

    public GameObject alive;
    public GameObject destroyed;

    private Transform tr;

    /// <summary>
    /// Guards Kill so that further projectile hits after destruction don't release soldiers or
    /// confirm kills again.
    /// </summary>
    private bool isKilled = false;

    protected override void Start() {

        base.Start();

        tr = transform;
        isKilled = false;

        CGame.gameManager.radar.Add(this.gameObject, eRelation.eR_Enemy);
    }


    protected override void Awake() {

        base.Awake();

    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Projectile")
        {
            Ammo ammo = other.gameObject.GetComponent<Ammo>();
            // Life can go negative, and any value of 0 or below kills. For example, life 10 hit by
            // damage 12 gives -2, which kills.
            life -= ammo.damage;

            if (life <= 0.0f)
            {
                Kill();
            }
        }
    }

    private void Kill() {
        if (!isKilled) {

            // The soldier release is started before the collector and this object are deactivated.
            StartCoroutine(collector.EmptySlots(tr));
            collector.gameObject.SetActive(false);

            alive.SetActive(false);

            // The wreck is unparented so it stays active and visible after this object is
            // deactivated below.
            destroyed.transform.parent = null;
            destroyed.SetActive(true);

            isKilled = true;
    
            // The same check runs over all four weapon lists, so any weapon targeting this
            // transform is told the kill happened.
            for (int i = 0; i < CGame.gameManager.mainWeapons.Count; i++) {
                if (CGame.gameManager.mainWeapons[i].target == tr)
                    CGame.gameManager.mainWeapons[i].KillConfirm();
            }
    
            for (int i = 0; i < CGame.gameManager.wingInnerWeapons.Count; i++) {
                if (CGame.gameManager.wingInnerWeapons[i].target == tr)
                    CGame.gameManager.wingInnerWeapons[i].KillConfirm();
            }
    
            for (int i = 0; i < CGame.gameManager.wingMiddleWeapons.Count; i++) {
                if (CGame.gameManager.wingMiddleWeapons[i].target == tr)
                    CGame.gameManager.wingMiddleWeapons[i].KillConfirm();
            }
    
            for (int i = 0; i < CGame.gameManager.wingOuterWeapons.Count; i++) {
                if (CGame.gameManager.wingOuterWeapons[i].target == tr)
                    CGame.gameManager.wingOuterWeapons[i].KillConfirm();
            }
    
            this.gameObject.SetActive(false);
        }
    }

    private bool saved_collector_active = false;

	protected override void Save()
	{
        base.Save();
        saved_active = this.gameObject.activeInHierarchy;
        savedKilled = isKilled;
        savedTransformPosition = transform.position;
        savedTransformRotation = transform.rotation;

        savedLocalPosition1 = alive.transform.localPosition;
        savedLocalRotation1 = alive.transform.localRotation;
        savedLocalPosition2 = destroyed.transform.localPosition;
        savedLocalRotation2 = destroyed.transform.localRotation;

        // Stores the parent of whichever model was active at save time, so Reset can put that
        // model back.
        if (!savedKilled)
            savedParent = alive.transform.parent;
        else
            savedParent = destroyed.transform.parent;

        savedLife = life;
        saved_collector_active = collector.gameObject.activeInHierarchy;
	}

	protected override void Reset()
	{
        base.Reset();
        isKilled = savedKilled;
        transform.position = savedTransformPosition;
        transform.rotation = savedTransformRotation;

        // When alive, both models are put under the saved parent. When killed, only the wreck is,
        // and the intact model keeps its current parent.
        if (!savedKilled) {
            this.gameObject.SetActive(true);
            alive.SetActive(true);
            destroyed.SetActive(false);
            
            alive.transform.parent = savedParent;
            destroyed.transform.parent = savedParent;
        }
        else {
            this.gameObject.SetActive(false);
            alive.SetActive(false);
            destroyed.SetActive(true);
            
            destroyed.transform.parent = savedParent;
        }

        alive.transform.localPosition = savedLocalPosition1;
        alive.transform.localRotation = savedLocalRotation1;
        destroyed.transform.localPosition = savedLocalPosition2;
        destroyed.transform.localRotation = savedLocalRotation2;

        life = savedLife;

        // The cage returns to the radar as an enemy only if it was alive and active when saved;
        // otherwise it is removed.
        if (!isKilled && saved_active) {
            CGame.gameManager.radar.Add(this.gameObject, eRelation.eR_Enemy);
        } else {
            CGame.gameManager.radar.Remove(this.gameObject.transform);
        }

        collector.gameObject.SetActive(saved_collector_active);
	}
}
