using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A soldier waiting for rescue. An AwakeTrigger calls it when the helicopter is near; it then
/// runs to a free slot of the helicopter's collectors (the cabin only while landed) and sits
/// there. Unloaded in one of its safeZones (any zone when the list is empty) it runs into the
/// zone and counts as saved.
/// </summary>
public class Soldier : SaveableObject
{
    public List<GameObject> safeZones = new List<GameObject>();
    public float speed = 3f;

    SoldierCollector collector;
    SafeZone goal;
    bool callHeli;
    bool isSaved;
    bool walking;
    Vector3 walkTarget;
    float delay;

    SoldierCollector saved_collector;
    SafeZone saved_goal;
    bool saved_walking;
    Vector3 saved_walkTarget;

    public bool takePlace { get { return collector != null; } }

    /// <summary>
    /// True while the soldier stands free on the ground and a collector touching it may take it.
    /// </summary>
    public bool IsFree { get { return !takePlace && !isSaved && !walking && goal == null && delay <= 0f; } }

    protected override void Start()
    {
        base.Start();
        ShowOnRadar(!isSaved);
    }

    public void GoToHeli(bool go)
    {
        callHeli = go;
        if (go && IsFree)
            SoundManager.Instance.SoldierOnTheGround();
    }

    /// <summary>
    /// Puts the soldier out of a wrecked helicopter where it is; the caller sets its parent.
    /// </summary>
    public void Eject()
    {
        SoldierCollector c = collector;
        GetOut(null);
        if (c) c.Refresh();
    }

    public bool Accepts(SafeZone zone)
    {
        return safeZones == null || safeZones.Count == 0 || safeZones.Contains(zone.gameObject);
    }

    public void SitIn(SoldierCollector c, Transform seat)
    {
        collector = c;
        walking = false;
        goal = null;
        delay = 0f;
        transform.parent = seat;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Leaves the seat; with a zone it runs into the zone to be saved there.
    /// </summary>
    public void GetOut(SafeZone zone)
    {
        collector = null;
        transform.parent = null;
        transform.position = Ground(transform.position);
        transform.rotation = Quaternion.identity;
        goal = zone;
        walking = zone != null;
        if (walking)
            walkTarget = Ground(zone.transform.position);
    }

    /// <summary>
    /// Freed from a cage or convoy: after the delay it walks out to the target.
    /// </summary>
    public void Release(Transform target, float wait)
    {
        GetOut(null);
        walking = true;
        walkTarget = Ground(target.position);
        delay = wait;
    }

    void Update()
    {
        if (takePlace || isSaved || CGame.gameManager == null || CGame.gameManager.State != GameManager.eState.inprogress)
            return;

        if (delay > 0f)
        {
            delay -= Time.deltaTime;
            return;
        }

        if (walking)
        {
            if (!MoveTo(walkTarget))
                return;
            walking = false;
            if (goal != null)
            {
                isSaved = true;
                tag = "Saved";
                ShowOnRadar(false);
                SoundManager.Instance.PlaySoldierSafe();
                CGame.gameManager.SoldierSaved(this);
            }
            return;
        }

        Helicopter h = CGame.gameManager.helicopter;
        if (!callHeli || !h || !h.gameObject.activeInHierarchy)
            return;

        // The cabin takes soldiers only on the ground; the ropes of fast-rope missions at any time.
        SoldierCollector[] collectors = { h.soldierCollector, h.ropeSoldierCollector1, h.ropeSoldierCollector2 };
        foreach (SoldierCollector c in collectors)
        {
            if (!c || !c.gameObject.activeInHierarchy || c.isFull || (c == h.soldierCollector && !h.isLanded))
                continue;

            Vector3 seat = c.FreeSlot().position;
            if (MoveTo(new Vector3(seat.x, transform.position.y, seat.z)) && Mathf.Abs(seat.y - transform.position.y) < 2.5f)
                c.Seat(this);
            return;
        }
        // Every collector is full: the soldier waits where it is.
    }

    bool MoveTo(Vector3 target)
    {
        Vector3 d = target - transform.position;
        float step = speed * Time.deltaTime;
        if (d.magnitude <= step)
        {
            transform.position = target;
            return true;
        }
        transform.position += d.normalized * step;
        if (d.x != 0f || d.z != 0f)
            transform.rotation = Quaternion.LookRotation(new Vector3(d.x, 0f, d.z));
        return false;
    }

    Vector3 Ground(Vector3 p)
    {
        RaycastHit hit;
        Helicopter h = CGame.gameManager.helicopter;
        if (h && Physics.Raycast(p + Vector3.up, Vector3.down, out hit, 100f, h.groundLayer))
            p.y = hit.point.y;
        return p;
    }

    void ShowOnRadar(bool show)
    {
        if (show)
        {
            // A soldier waiting for the helicopter is a highlighted target, as an unsaved cargo is.
            CGame.gameManager.radar.Add(gameObject, eRelation.eR_Friendly);
            CGame.gameManager.radar.HighLight(transform, true);
        }
        else
            CGame.gameManager.radar.Remove(transform);
    }

    protected override void Save()
    {
        base.Save();
        savedKilled = isSaved;
        saved_collector = collector;
        saved_goal = goal;
        saved_walking = walking;
        saved_walkTarget = walkTarget;
    }

    protected override void Reset()
    {
        base.Reset();
        SoldierCollector old = collector;
        collector = saved_collector;
        goal = saved_goal;
        walking = saved_walking;
        walkTarget = saved_walkTarget;
        isSaved = savedKilled;
        delay = 0f;
        transform.parent = savedParent;
        transform.position = savedTransformPosition;
        transform.rotation = savedTransformRotation;
        tag = isSaved ? "Saved" : "Soldier";
        ShowOnRadar(!isSaved);
        if (old) old.Refresh();
        if (collector) collector.Refresh();
    }
}
