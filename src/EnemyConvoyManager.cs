/*
 * Builds and manages the enemy controllers of one convoy. Awake turns the placed members' poses
 * into spawn points, and Init binds each member's EnemyController to the convoy and hands it a
 * route and a stopping slot. RespawnNewMembers replaces the members from prefabs at those spawn
 * points and re-runs Init. The enemies array that Init builds backs the alive and killed counts,
 * and Save and Reset snapshot and restore it. When a FireAllowedTrigger is attached, Init refills
 * its list with the members so they hold fire until they enter it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnemyConvoyManager : ConvoyManager
{
    /// <summary>
    /// Optional second route; when stopInOrder is set, odd-indexed members use it.
    /// </summary>
    public Transform[] waypoints2;
    public GameObject[] memberPrefabs;
    public Transform[] spawnpoints;

    private EnemyController[] enemies = null;

    /// <summary>
    /// When true, each later member on a route stops one waypoint earlier, so the convoy halts in a
    /// queue. When false, all members run the full route, and EnemyController fails an AttackSupply
    /// mission when they head for the last waypoint.
    /// </summary>
    public bool stopInOrder = true;
    public float startTime = -1;

    private EnemyController[] saved_enemies;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Awake()
    {
        base.Awake();

        if (members != null && members.Length > 0)
        {
            // Records each placed member's pose under a new child named Spawnpoints, before
            // anything has moved.
            spawnpoints = new Transform[members.Length];
            Transform parent = new GameObject("Spawnpoints").transform;
            parent.parent = this.transform;
            for (int i = 0; i < members.Length; ++i)
            {
                spawnpoints[i] = new GameObject("SP" + i).transform;
                spawnpoints[i].position = members[i].transform.position;
                spawnpoints[i].rotation = members[i].transform.rotation;
                spawnpoints[i].parent = parent;
            }
        }
    }

    protected override void Init()
    {
        if (fireAllowedTrigger)
        {
            // Cleared first, so a re-run from RespawnNewMembers does not keep the replaced members
            // in the list.
            fireAllowedTrigger.objectsToActivate.Clear();
        }

        if (members != null)
        {
            // Running count of members assigned to each route, used to give each successive member
            // an earlier stop.
            int[] routeMemberCounts = new int[2];
            enemies = new EnemyController[members.Length];
            for (int memberIndex = 0; memberIndex < members.Length; memberIndex++)
            {
                if (members[memberIndex] == null)
                {
                    // A missing member only logs a warning and leaves its enemies slot null.
                    Logger.LogWarning("Welvazo, valami van itt megint");
                }
                else
                {
                    EnemyController ec = members[memberIndex].GetComponent<EnemyController>();
                    enemies[memberIndex] = ec;
                    ec.SetConvoj(this);
                    if (stopInOrder)
                    {
                        if (waypoints2.Length > 0)
                        {
                            ec.waypoints = memberIndex % 2 == 0 ? waypoints : waypoints2;
                            // Even indices take waypoints and odd ones take waypoints2, each route
                            // counting its own queue. With 6 and 4 waypoints, members 0, 1, 2 and
                            // 3 get last_wp_index 6, 4, 5 and 3.
                            ec.last_wp_index = memberIndex % 2 == 0 ? waypoints.Length - routeMemberCounts[0]++ : waypoints2.Length - routeMemberCounts[1]++;
                        }
                        else
                        {
                            ec.waypoints = waypoints;
                            ec.last_wp_index = waypoints.Length - routeMemberCounts[0]++;
                        }
                    }
                    else
                    {
                        ec.waypoints = waypoints;
                        ec.last_wp_index = waypoints.Length;
                    }

                    if (fireAllowedTrigger)
                    {
                        fireAllowedTrigger.objectsToActivate.Add(members[memberIndex].GetComponent<EnemyController>());
                    }
                }
            }
        }

        if (fireAllowedTrigger)
        {
            // Runs after the list is complete, so the trigger disables firing on every member, or
            // hides itself when there are none.
            fireAllowedTrigger.Init();
        }
    }

    /// <summary>
    /// Members that never had a controller leave null entries here, which these loops pass over.
    /// </summary>
    public override bool IsAlive()
    {
        for (int i = 0; i < enemies.Length; ++i)
        {
            if (enemies[i] && !enemies[i].IsKilled())
            {
                return true;
            }
        }

        return false;
    }

    public override bool RespawnNewMembers()
    {
        // respawnCount comes from the base class; at 0, no respawn happens.
        if (respawnCount == 0)
        {
            return false;
        }
        for (int i = 0; i < members.Length; ++i)
        {
            // Old members are detached from the convoy hierarchy but left in the scene.
            members[i].transform.parent = null;
        }
        // The arrays are resized only when the prefab count differs from the member count;
        // otherwise members are overwritten in place.
        if (members.Length != memberPrefabs.Length)
        {
            enemies = new EnemyController[memberPrefabs.Length];
            members = new GameObject[memberPrefabs.Length];
        }

        for (int i = 0; i < memberPrefabs.Length; ++i)
        {
            // Prefabs beyond the placed members take the spawn points again from the first one.
            members[i] = Instantiate(memberPrefabs[i]);
            members[i].transform.position = spawnpoints[i % spawnpoints.Length].position;
            members[i].transform.rotation = spawnpoints[i % spawnpoints.Length].rotation;
        }

        this.Init();

        respawnCount--;
        return true;
    }

    public override int GetLivingMemberCount()
    {
        var livingCount = 0;

        for (int i = 0; i < enemies.Length; ++i)
        {
            if (enemies[i] && !enemies[i].IsKilled())
            {
                ++livingCount;
            }
        }

        return livingCount;
    }

    public override int GetKilledMemberCount()
    {
        var killedCount = 0;

        for (int i = 0; i < enemies.Length; ++i)
        {
            if (enemies[i] && enemies[i].IsKilled())
            {
                ++killedCount;
            }
        }

        return killedCount;
    }

    protected override void Save()
    {
        base.Save();

        // Copies the references, not the controllers; each controller restores itself through its
        // own Reset.
        saved_enemies = new EnemyController[enemies.Length];
        enemies.CopyTo(saved_enemies, 0);
    }

    protected override void Reset()
    {
        base.Reset();

        enemies = new EnemyController[saved_enemies.Length];
        saved_enemies.CopyTo(enemies, 0);
    }
}
