/*
 * Base class for destructible enemy weapons: tracks lives, scales a smoke effect with damage, and
 * swaps the weapon for its dead object plus coins when lives run out. It also snapshots and
 * restores that state. Projectile triggers call Damage, which calls DestroyWeapon at zero.
 * SetTarget and Activate are empty hooks that subclasses override and that Reset calls to clear
 * them. Save and Reset do nothing beyond the base class when no dead object is set.
 */
using System.Collections.Generic;
using UnityEngine;
using LS.P31;

public class EnemyWeapon : SaveableObject
{
    public float lives = 100;
    public GameObject dead;
    private float max_lives;
    public int coinNum = 1;

    [SerializeField]
    protected bool Fixed;
    public ParticleSystem smoke;

    /// <summary>
    /// Local poses of the dead object's non-coin descendants, captured in Start and reapplied by
    /// Reset.
    /// </summary>
    private List<TransformSave> transform_saves = new List<TransformSave>();
    private class TransformSave
    {
        public Transform _object;
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// Same depth-first walk as in EnemyController: coin children and their subtrees are skipped.
    /// </summary>
    private void GetTransforms(Transform parent)
    {
        for (int i = 0, len = parent.transform.childCount; i < len; i++)
        {
            Transform child = parent.transform.GetChild(i);
            if (child.GetComponent<Coin>())
            {
                continue;
            }

            TransformSave transform_data = new TransformSave();
            transform_data._object = parent.transform.GetChild(i);
            transform_data.position = transform_data._object.localPosition;
            transform_data.rotation = transform_data._object.localRotation;
            transform_saves.Add(transform_data);
            GetTransforms(transform_data._object);
        }
    }

    protected override void Start()
    {
        base.Start();
        // The full lives are kept for the smoke ratio, with or without a dead object.
        max_lives = lives;
        if (dead != null)
        {
            GetTransforms(dead.transform);

            if (smoke)
            {
                // At start lives equal max_lives, so size and rate are 0 and the smoke stays
                // hidden until the first damage.
                float t_smoke = 1 - (lives / max_lives);
                smoke.startSize = t_smoke;
                smoke.emissionRate = t_smoke * 10;
                smoke.gameObject.SetActive(false);
            }
        }
    }

    public virtual void SetTarget(GameObject target)
    {

    }

    public virtual void Activate(bool active)
    {

    }

    public void DestroyWeapon()
    {
        enabled = false;
        Collider c = GetComponent<Collider>();
        if (c)
        {
            c.enabled = false;
        }

        CGame.gameManager.helicopter.RemoveTrarget(transform);

        this.gameObject.SetActive(false);

        if (dead)
        {
            // Detached so the dead object shows even though this object was just deactivated,
            // since a child of an inactive object stays hidden; coinNum coins are then created at
            // it.
            dead.transform.parent = null;
            dead.SetActive(true);
            GameManager.CreateCoins(coinNum, dead.transform);
        }
    }

    public void Damage(float value)
    {
        lives -= value;

        if (lives <= 0)
        {
            lives = 0;
            DestroyWeapon();
        }
        else if (smoke)
        {
            // Smoke grows with damage taken: 100 lives cut to 75 gives a start size of 0.25 and an
            // emission rate of 2.5.
            float t_smoke = 1 - (lives / max_lives);
            smoke.startSize = t_smoke;
            smoke.emissionRate = t_smoke * 10;
            if (!smoke.gameObject.activeInHierarchy)
            {
                smoke.gameObject.SetActive(true);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Projectile")
        {
            Ammo ammo = other.gameObject.GetComponent<Ammo>();
            // Only projectiles without area damage hurt the weapon here.
            if (ammo.GetAeraDamage() == 0)
            {
                Damage(ammo.damage);
            }
        }
    }

    protected override void Save()
    {
        base.Save();

        if (dead == null)
        {
            return;
        }

        saved_life = lives;
        // Killed is derived from lives rather than stored, and DestroyWeapon leaves lives at
        // exactly 0.
        savedKilled = lives <= 0;

        savedTransformPosition = transform.position;
        savedTransformRotation = transform.rotation;

        savedLocalPosition1 = transform.localPosition;
        savedLocalRotation1 = transform.localRotation;

        savedLocalPosition2 = dead.transform.localPosition;
        savedLocalRotation2 = dead.transform.localRotation;

        if (!savedKilled)
        {
            savedParent = transform.parent;

        }
        else
        {
            savedParent = dead.transform.parent;
        }

        saved_enabled = enabled;
        // Requires a Collider on this object whenever dead is set, because both Save and Reset use
        // GetComponent<Collider>() without a check.
        saved_collider_enabled = GetComponent<Collider>().enabled;
    }

    private bool saved_enabled = false;
    private bool saved_collider_enabled = false;
    private float saved_life = 0;

    protected override void Reset()
    {
        base.Reset();

        if (dead == null)
        {
            return;
        }

        lives = saved_life;

        if (!savedKilled)
        {
            gameObject.SetActive(true);
            dead.SetActive(false);

            dead.transform.parent = savedParent;
        }
        else
        {
            gameObject.SetActive(false);
            dead.SetActive(true);
            dead.transform.parent = savedParent;
            dead.transform.position = savedTransformPosition;
            dead.transform.rotation = savedTransformRotation;
        }
        transform.localPosition = savedLocalPosition1;
        transform.localRotation = savedLocalRotation1;

        dead.transform.localPosition = savedLocalPosition2;
        dead.transform.localRotation = savedLocalRotation2;

        for (int i = 0; i < transform_saves.Count; ++i)
        {
            transform_saves[i]._object.localPosition = transform_saves[i].position;
            transform_saves[i]._object.localRotation = transform_saves[i].rotation;
            transform_saves[i]._object.gameObject.SetActive(true);
        }

        enabled = saved_enabled;
        GetComponent<Collider>().enabled = saved_collider_enabled;

        // These are virtual hooks, so a subclass such as EnemyMG drops its target and stops firing
        // after a restore.
        SetTarget(null);
        Activate(false);
    }
}
