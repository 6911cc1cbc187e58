using UnityEngine;

/// <summary>
/// A landing zone trigger (tag "BaseZone" for the base, "Checkpoint" for checkpoints). It tells
/// GameManager when the helicopter is inside; once the helicopter has landed it unloads the
/// soldiers that belong here and, on a checkpoint, opens the checkpoint screen. Soldier ropes
/// unload and carried cargo is taken without landing.
/// </summary>
public class SafeZone : MonoBehaviour
{
    public bool isCheckpoint;

    bool checkpointShown;
    bool touched;

    protected virtual void Start()
    {
        CGame.gameManager.radar.Add(gameObject, eRelation.eR_Neutral);
    }

    bool IsHeli(Collider other)
    {
        Helicopter h = CGame.gameManager.helicopter;
        return h && (other.transform == h.transform || other.gameObject == h.playable);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!IsHeli(other)) return;
        CGame.gameManager.InSafeZone(true, this);
        if (CompareTag("BaseZone"))
            CGame.gameManager.InBaseZone(true);
    }

    void OnTriggerExit(Collider other)
    {
        if (!IsHeli(other)) return;
        if (checkpointShown && !CGame.Instance.IsTutorial)
            CGame.popupLayer.CloseCheckpointGUI(false);
        checkpointShown = false;
        if (CGame.gameManager.GetCurrentSafeZone() == this)
            CGame.gameManager.InSafeZone(false, this);
        if (CompareTag("BaseZone"))
            CGame.gameManager.InBaseZone(false);
    }

    void OnTriggerStay(Collider other)
    {
        GameManager gm = CGame.gameManager;
        if (gm.State != GameManager.eState.inprogress) return;
        Helicopter h = gm.helicopter;

        if (IsHeli(other))
        {
            if (gm.GetCurrentSafeZone() != this)
                gm.InSafeZone(true, this);
            if (!h.isLanded)
            {
                checkpointShown = checkpointShown && CGame.popupLayer.checkpointGUI;
                return;
            }
            if (h.soldierCollector && h.soldierCollector.gameObject.activeInHierarchy)
                h.soldierCollector.DropSoldiers(this);
            if (isCheckpoint && !checkpointShown && !CGame.Instance.IsTutorial)
            {
                checkpointShown = true;
                if (!touched)
                {
                    touched = true;
                    gm.touchedcheckp++;
                }
                CGame.popupLayer.ShowCheckpointGUI(this);
            }
            return;
        }

        SoldierCollector rope = other.GetComponent<SoldierCollector>();
        if (rope && h && (rope == h.ropeSoldierCollector1 || rope == h.ropeSoldierCollector2))
        {
            rope.DropSoldiers(this);
            return;
        }

        // Carried cargo is taken once it hangs still inside a zone it may be delivered to.
        Cargo cargo = other.GetComponent<Cargo>();
        Rigidbody rb = other.GetComponent<Rigidbody>();
        if (cargo && other.CompareTag("SavedCargo") && cargo.IsValidSafeZone(gameObject) && (rb == null || rb.velocity.magnitude < 1f))
        {
            if (h.cargoCollector)
                h.cargoCollector.SetFree();
            FixedJoint joint = other.GetComponent<FixedJoint>();
            if (joint) Destroy(joint);
            other.tag = "Saved";
            FixObject(other.gameObject);
            gm.onHeli = h.NumberOfSoldiersAndCargoCarried();
            gm.CargoSaved();
        }
    }

    /// <summary>
    /// A delivered cargo stays where it was set down and leaves the radar's targets.
    /// </summary>
    protected virtual void FixObject(GameObject o)
    {
        CGame.gameManager.radar.HighLight(o.transform, false);
        Rigidbody rb = o.GetComponent<Rigidbody>();
        if (rb) Destroy(rb);
    }

    public void SetHighlighted()
    {
        CGame.gameManager.radar.HighLight(transform, true);
    }

    public void ClearHighlighted()
    {
        CGame.gameManager.radar.HighLight(transform, false);
    }

    public void AddAmmo()
    {
        // Setting ExtraAmmo reloads every mounted weapon and rebuilds the ammo totals.
        CGame.gameManager.helicopter.ExtraAmmo = CGame.gameManager.ExtraAmmoMultiplier;
    }

    public void AddHealth()
    {
        CGame.gameManager.helicopter.AddHealth(CGame.gameManager.maxHealth, GameManager.eDeathType.none);
    }

    /// <summary>
    /// Saves the checkpoint: the helicopter's place and ammunition and every saveable object.
    /// </summary>
    public void SaveState()
    {
        GameManager gm = CGame.gameManager;
        gm.checkPoint = gm.helicopter.transform.position;
        gm.helicopter.SaveAmmos();
        SaveableObject.SaveObjects();
        gm.HasSavedOnCheckpoint = true;
    }
}
