using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Seats for soldiers: the helicopter's cabin, the ropes of fast-rope missions, a cage or a
/// convoy vehicle. A seated soldier is the child of its slot's position. A free soldier touching
/// the collector's trigger is taken in while the mission runs.
/// </summary>
public class SoldierCollector : MonoBehaviour
{
    [Serializable]
    public class Slot
    {
        public Transform position;
        public bool isTaken;
    }

    public Slot[] slots = new Slot[0];

    public bool isFull { get { return FreeSlot() == null; } }

    public bool isEmpty
    {
        get
        {
            foreach (Slot s in slots)
                if (s.isTaken) return false;
            return true;
        }
    }

    void Start()
    {
        // Soldiers laid out inside the slots (prisoners in a cage) are seated from the start.
        foreach (Slot s in slots)
        {
            Soldier soldier = Seated(s);
            if (soldier) soldier.SitIn(this, s.position);
        }
        Refresh();
    }

    static Soldier Seated(Slot s)
    {
        return s.position.childCount > 0 ? s.position.GetChild(0).GetComponent<Soldier>() : null;
    }

    public Transform FreeSlot()
    {
        foreach (Slot s in slots)
            if (!s.isTaken) return s.position;
        return null;
    }

    public bool Seat(Soldier soldier)
    {
        Transform seat = FreeSlot();
        if (seat == null) return false;

        soldier.SitIn(this, seat);
        Refresh();
        if (IsOnHeli())
        {
            if (this != CGame.gameManager.helicopter.soldierCollector)
                SoundManager.Instance.PlaySoldierOnTheRope();
            CGame.gameManager.SoldierOnHeli();
        }
        return true;
    }

    /// <summary>
    /// With a zone, the soldiers that may be saved there get out and run into it. Without one
    /// (the helicopter is lost) every soldier is put out where it is.
    /// </summary>
    public void DropSoldiers(SafeZone zone = null)
    {
        foreach (Slot s in slots)
        {
            Soldier soldier = Seated(s);
            if (soldier && (zone == null || soldier.Accepts(zone)))
                soldier.GetOut(zone);
        }
        Refresh();
    }

    /// <summary>
    /// Frees the seated soldiers at once, so they outlive the collector when the cage or vehicle
    /// is switched off, and sends them out one by one, half a second apart, toward the target.
    /// </summary>
    public IEnumerator EmptySlots(Transform target)
    {
        float wait = 0f;
        foreach (Slot s in slots)
        {
            Soldier soldier = Seated(s);
            if (soldier)
            {
                soldier.Release(target, wait);
                wait += 0.5f;
            }
        }
        Refresh();
        yield break;
    }

    /// <summary>
    /// Slots follow their children; the helicopter's load count follows the slots.
    /// </summary>
    public void Refresh()
    {
        foreach (Slot s in slots)
            s.isTaken = s.position.childCount > 0;
        if (IsOnHeli())
            CGame.gameManager.onHeli = CGame.gameManager.helicopter.NumberOfSoldiersAndCargoCarried();
    }

    bool IsOnHeli()
    {
        Helicopter h = CGame.gameManager ? CGame.gameManager.helicopter : null;
        return h && (this == h.soldierCollector || this == h.ropeSoldierCollector1 || this == h.ropeSoldierCollector2);
    }

    void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Soldier") || CGame.gameManager.State != GameManager.eState.inprogress)
            return;
        Soldier soldier = other.GetComponent<Soldier>();
        if (soldier && soldier.IsFree)
            Seat(soldier);
    }
}
