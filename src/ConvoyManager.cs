/*
 * Tracks one convoy of jeeps. It takes member objects from the children of the current convoy
 * instance, answers waypoint queries, spawns replacement convoys from prefabs up to a respawn
 * limit, and counts living and killed jeeps. Save copies the member arrays so Reset can restore
 * the membership and active state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Prime31;

public class ConvoyManager : SaveableObject
{
	public Transform[] waypoints;
	public Transform convoySpawnPoint;
	public GameObject[] convoyPrefabs;
    public GameObject[] members;
	JeepConvoy[] jeeps = new JeepConvoy[0];
	public int index;
	[SerializeField]
	GameObject newConvoy;


	[SerializeField]
	public int respawnCount = -1;


    public FireAllowedTrigger fireAllowedTrigger;

    List<GameObject> allWayponts = new List<GameObject>();

    protected override void Start() {

        base.Start();

    }

    protected override void Awake() {

        base.Awake();

        this.Init();

        // Waypoints are gathered by name from the children of a child called "waypoints". Without
        // that child, HasWaypoint is false for everything.
        Transform waypointRoot = transform.Find("waypoints");
        if (waypointRoot) {

            for (int i = 0; i < waypointRoot.childCount; i++) {
                allWayponts.Add(waypointRoot.GetChild(i).gameObject);
            }
        }

    }

    public bool HasWaypoint(GameObject wp) {
        return allWayponts.IndexOf(wp) >= 0;
    }

	/// <summary>
	/// Rebuilds members and jeeps from newConvoy's direct children and registers this manager with
	/// each jeep. Every child must carry a JeepConvoy component.
	/// </summary>
	protected virtual void Init()
	{
		if (newConvoy)
		{
			members = new GameObject[newConvoy.transform.childCount];
			jeeps = new JeepConvoy[newConvoy.transform.childCount];
			for (int i = 0; i < newConvoy.transform.childCount; i++)
			{
				members[i] = newConvoy.transform.GetChild(i).gameObject;
				jeeps[i] = members[i].GetComponent<JeepConvoy>();
				jeeps[i].SetConvoj(this);
			}
		}
	}

	/// <summary>
	/// Returns the waypoint's index, or -1 both for the last waypoint (the spawn point) and for no
	/// match. With four waypoints, waypoints[1] gives 1 and waypoints[3] gives -1.
	/// </summary>
	public int CheckWPIdx(Transform target)
	{
		for (int i = 0; i < waypoints.Length; i++)
		{
			if (waypoints[i] == target)
			{
				if (i == waypoints.Length - 1)
					return -1;// спавн точка

				return i;
			}
		}
        
		return -1;
	}

	public bool SpawnNewConvoy()
	{
		if (convoyPrefabs.Length > 0 && convoyPrefabs[index])
		{
			// A negative respawnCount means unlimited, because decrementing keeps it negative,
			// while a positive count runs down to 0. For example, 2 allows two spawns and then
			// returns false.
			if (respawnCount < 0 || respawnCount > 0)
			{
				newConvoy = Instantiate(convoyPrefabs[index], convoySpawnPoint.position, convoySpawnPoint.rotation);
				this.Init();

				respawnCount--;

				return true;
			}
		}
		return false;
	}

	public virtual bool IsAlive()
	{
		int count = 0;
		// The convoy counts as alive if any jeep isn't killed. With no jeeps it is false.
		for (int i = 0; i < jeeps.Length; i++)
		{
			if (!jeeps[i].IsKilled()) count++;
		}

		return (count > 0);
	}

	public virtual bool RespawnNewMembers()
	{
        return SpawnNewConvoy();
	}

    public void SetRelation(eRelation relation) {
        for (int i = 0; i < members.Length; i++) {
            CGame.gameManager.radar.SetRelation(members[i], relation);
        }
    }

	public virtual int GetLivingMemberCount()
	{
		int count = 0;
		for (int i = 0; i < jeeps.Length; i++)
		{
			if (!jeeps[i].IsKilled()) count++;
		}

		return count;
	}

	public virtual int GetKilledMemberCount()
	{
		int count = 0;
		for (int i = 0; i < jeeps.Length; i++)
		{
			if (jeeps[i].IsKilled()) count++;
		}

		return count;
	}

    protected int saved_respawnCount = 0;
    protected int saved_index = 0;
    protected GameObject[] saved_members;
    JeepConvoy[] saved_jeeps;
    GameObject saved_newConvoy;
    protected bool saved_activeInHeirarchy = false;

	protected override void Save()
	{
        base.Save();
        saved_respawnCount = respawnCount;
        saved_index = index;
        // Copies the member, jeep and convoy references; each member keeps its own state.
        saved_members = new GameObject[members.Length];
        members.CopyTo(saved_members, 0);
        saved_jeeps = (JeepConvoy[])jeeps.Clone();
        saved_newConvoy = newConvoy;
        saved_activeInHeirarchy = this.gameObject.activeInHierarchy;
	}

	protected override void Reset()
	{
        base.Reset();
        respawnCount = saved_respawnCount;
        index = saved_index;
        // The arrays are copied again, so a later Init or respawn that replaces members and jeeps
        // leaves the snapshot as it was.
        members = new GameObject[saved_members.Length];
        saved_members.CopyTo(members, 0);
        jeeps = (JeepConvoy[])saved_jeeps.Clone();
        newConvoy = saved_newConvoy;
        this.gameObject.SetActive(saved_activeInHeirarchy);
	}
}
