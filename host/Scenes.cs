using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scene builders: the menu (build index 0), the tutorial (1) and one mission layout that
/// every mission index (2..41) fills by its mode from GameSettings. Each builder lays out what the
/// scripts look up; the CGame object comes last, since its Awake finds the rest.
/// </summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        Engine.RegisterScene(0, "Menu", Menu);
        Engine.RegisterScene(1, "tutorial", () => Mission(1));
        for (int i = 2; i <= CGame.LEVELCOUNT; i++)
        {
            int level = i;
            Engine.RegisterScene(i, ((CGame.eApplicationLevel)i).ToString(), () => Mission(level));
        }
    }

    /// <summary>A new object whose component gets its fields set before Awake runs.</summary>
    static T Make<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        set?.Invoke(c);
        Prefabs.Fill(go, false);
        go.SetActive(true);
        return c;
    }

    static void Common()
    {
        Engine.RegisterResource("coin", Prefabs.Coin());
        Engine.RegisterResource("RopeCollector", Prefabs.RopeCollector());

        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 6f, -15f);
        cam.AddComponent<Camera>();
        cam.AddComponent<PostEffect>();

        Make<SoundManager>("SoundManager");
        Make<Storage>("Storage", s =>
        {
            var types = Enum.GetValues(typeof(HelicopterInfo.eType)).Cast<HelicopterInfo.eType>()
                .Where(t => t != HelicopterInfo.eType.None && t != HelicopterInfo.eType.HelicopterCount).ToList();
            s.p_helicopters = types.Select(Prefabs.Helicopter).ToList();
            s.p_helicopters_menu = types.Select(Prefabs.MenuHelicopter).ToList();
            s.p_weapons = Enum.GetValues(typeof(WeaponInfo.eType)).Cast<WeaponInfo.eType>()
                .Where(t => t != WeaponInfo.eType.None).Select(Prefabs.Weapon).ToList();
            s.p_dogtag = Prefabs.Dogtag();
            s.p_enemy_soldier = Prefabs.EnemySoldier();
            s.p_coin = Prefabs.Coin().GetComponent<Coin>();
            s.p_sprites = Prefabs.Sprites(4, "sprite");
            s.go_controller_arrow = new GameObject("controller_arrow");
        });
    }

    static CGame Game(Tutorial tutorial = null)
    {
        return Make<CGame>("CGame", g =>
        {
            g.p_Tutorial = tutorial;
            g.p_PopupLayer = Prefabs.PopupLayer();
            g.p_MenuLayer = Prefabs.MenuLayer();
            g.p_timeManager = Prefabs.TimeManager();
            g.materialQueue = new Material[0];
            g.soldierPrefab = Prefabs.Soldier();
        });
    }

    static void Menu()
    {
        Common();
        Game();
    }

    // ---- missions (and the tutorial, level 1) ----

    static GameObject Box(string name, string tag, Vector3 position, Vector3 size, bool trigger, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.transform.position = position;
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.size = size;
        c.isTrigger = trigger;
        return go;
    }

    static T Zone<T>(string name, string tag, float x, bool checkpoint = false) where T : SafeZone
    {
        T z = Make<T>(name, s => s.isCheckpoint = checkpoint);
        z.tag = tag;
        z.gameObject.layer = Prefabs.PickupLayer;
        z.transform.position = new Vector3(x, 0f, 0f);
        BoxCollider c = z.gameObject.AddComponent<BoxCollider>();
        c.size = new Vector3(10f, 8f, 10f);
        c.center = new Vector3(0f, 4f, 0f);
        c.isTrigger = true;
        return z;
    }

    static Soldier Soldier(float x, SafeZone home, Transform parent = null)
    {
        GameObject go = Box("Soldier", "Soldier", new Vector3(x, 0.5f, 0f), new Vector3(0.5f, 1f, 0.5f), true, parent ?? GameObject.Find("map/entities").transform);
        go.SetActive(false);
        go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
        go.transform.position = new Vector3(x, 0f, 0f);
        Soldier s = go.AddComponent<Soldier>();
        s.safeZones = new List<GameObject> { home.gameObject };
        Prefabs.Fill(go, false);
        go.SetActive(true);
        return s;
    }

    /// <summary>A cage whose collector's seats hold prisoners, freed when it is shot.</summary>
    static void Cage(float x, SafeZone home, int prisoners)
    {
        GameObject go = Box("Cage", "Cage", new Vector3(x, 1f, 0f), new Vector3(2f, 2f, 2f), false);
        go.SetActive(false);
        global::Cage c = go.AddComponent<global::Cage>();
        c.life = 30f;
        c.collector = Prefabs.Seats(Prefabs.Child(go, "collector"), prisoners, 0.5f);
        foreach (SoldierCollector.Slot s in c.collector.slots)
            Soldier(x, home, s.position).name = "Prisoner";
        Prefabs.Fill(go);
        c.destroyed.SetActive(false);
        go.SetActive(true);
    }

    static TankController Tank(float x, bool mustBeDestroyed, Transform parent = null, bool armed = false)
    {
        GameObject go = Box("Tank", "Tank", new Vector3(x, 1f, 0f), new Vector3(3f, 2f, 4f), false, parent);
        go.SetActive(false);
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 20f;
        TankController t = go.AddComponent<TankController>();
        t.mustBeDestroyed = mustBeDestroyed;
        t.stationary = true;
        t.life = 100f;
        t.coinNum = 3;
        t.alive = Prefabs.Child(go, "alive");
        t.destroyed = Prefabs.Child(go, "destroyed");
        t.destroyed.SetActive(false);
        if (armed)
        {
            // the turret: a rocket launcher whose ammo box sits ahead of the hull, rockets homing
            t.rocketShooter = Prefabs.Child<RocketShooter>(go, "turret");
            t.rocketShooter.rocketHolder = Prefabs.Child(go, "turret/rocketHolder").transform;
            t.rocketShooter.ammoBox = Prefabs.Child(go, "turret/rocketHolder/ammoBox").transform;
            t.rocketShooter.ammoBox.localPosition = new Vector3(0f, 0f, 2.5f);
            t.rocketShooter.rateOfFire = 3f;
            t.rocketShooter.targetLocked = true;
            Prefabs.Shells(t.rocketShooter.ammoBox.gameObject, 3, WeaponInfo.eType.Enemy_Rocket, Prefabs.EnemyAmmoLayer, 15f, 3f, 10f);
        }
        Prefabs.Fill(go, false);
        go.SetActive(true);
        return t;
    }

    static GameObject Cargo(string name, Vector3 position, GameObject home, Transform parent = null)
    {
        GameObject go = Box(name, "Cargo", position, new Vector3(1.5f, 1.5f, 1.5f), false, parent);
        go.SetActive(false);
        go.AddComponent<Rigidbody>().mass = 2f;
        global::Cargo c = go.AddComponent<global::Cargo>();
        c.safeZones = new List<GameObject> { home };
        Prefabs.Fill(go, false);
        go.SetActive(true);
        return go;
    }

    /// <summary>Waypoint triggers along x under the convoy's "waypoints" child.</summary>
    static Transform[] Waypoints(Transform convoy, params float[] xs)
    {
        GameObject holder = Prefabs.Child(convoy.gameObject, "waypoints");
        return xs.Select((x, i) => Box("wp" + i, "Waypoint", new Vector3(x, 1f, 0f), new Vector3(2f, 6f, 20f), true, holder.transform).transform).ToArray();
    }

    /// <summary>
    /// The convoy of jeeps (the root "ConvoyManager" the jeeps look up) driving left from the
    /// base: friendly ("Player") to escort, or the enemy supply ("Convoy") to stop.
    /// </summary>
    static ConvoyManager Convoy(bool friendly, int count)
    {
        return Make<ConvoyManager>("ConvoyManager", cm =>
        {
            cm.waypoints = Waypoints(cm.transform, -30f, -90f, -150f);
            GameObject convoy = Prefabs.Child(cm.gameObject, "convoy");
            typeof(ConvoyManager).GetField("newConvoy", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cm, convoy);
            for (int i = 0; i < count; i++)
            {
                GameObject go = Box("Jeep" + i, friendly ? "Player" : "Convoy", new Vector3(-6f - 5f * i, 1f, 0f), new Vector3(2f, 2f, 3f), false, convoy.transform);
                go.layer = friendly ? Prefabs.PlayerLayer : 0;
                go.AddComponent<Rigidbody>().mass = 5f;
                JeepConvoy j = go.AddComponent<JeepConvoy>();
                j.life = 40f;
                j.alive = Prefabs.Child(go, "alive");
                j.destroyed = Prefabs.Child(go, "destroyed");
                j.destroyed.SetActive(false);
                go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
                Prefabs.Fill(go, false);
            }
        });
    }

    /// <summary>Enemy tanks driving at the defended object (close air support waves).</summary>
    static EnemyConvoyManager EnemyConvoy(int wave, float x)
    {
        return Make<EnemyConvoyManager>("EnemyConvoy" + wave, cm =>
        {
            cm.waypoints = Waypoints(cm.transform, -30f, -25f);
            cm.respawnCount = 0;
            TankController t = Tank(x, true, cm.transform);
            t.stationary = false;
            cm.members = new[] { t.gameObject };
            cm.memberPrefabs = new GameObject[0];
        });
    }

    /// <summary>
    /// The one mission layout along the x axis: the base zone at 0 where the helicopter starts,
    /// soldiers, cargo or build points to the right, checkpoints at 60 and beyond, enemies to the
    /// left, dogtags along the way; how many of each comes from the mission's settings.
    /// </summary>
    static void Mission(int level)
    {
        Mission mission = GameSettings.GetMission(level);
        var mode = mission.Mode;
        int targets = Math.Max(1, mission.targetCount);
        Prefabs.LayerMatrix();
        Common();

        GameObject map = new GameObject("map");
        new GameObject("entities").transform.SetParent(map.transform, false);
        GameObject ground = Box("ground", "Ground", new Vector3(0f, -5f, 0f), new Vector3(1000f, 10f, 60f), false, map.transform);
        ground.layer = Prefabs.GroundLayer;

        SafeZone home = Zone<SafeZone>("BaseZone", "BaseZone", 0f);
        List<SafeZone> checkpoints = new List<SafeZone>();
        for (int i = 0; i < Math.Max(1, mission.Checkpoints); i++)
            checkpoints.Add(Zone<SafeZone>("Checkpoint" + i, "Checkpoint", 60f * (i + 1), true));

        List<GameObject> cargos = new List<GameObject>();
        Transform cargoStart = new GameObject("cargoStartPoint").transform;
        cargoStart.position = new Vector3(20f, 1f, 0f);
        TargetOjectContainer defended = null;
        ConvoyManager[] targetConvoys = new ConvoyManager[0], enemyConvoys = new ConvoyManager[0];
        switch (mode)
        {
            case global::Mission.eMissionMode.Soldier:
            case global::Mission.eMissionMode.Convoj:
                int caged = mode == global::Mission.eMissionMode.Soldier && targets >= 10 ? 2 : 0; // the larger soldier missions
                for (int i = 0; i < targets - caged; i++)
                    Soldier(30f + 1.5f * i, home);
                if (caged > 0)
                    Cage(27f, home, caged);
                break;
            case global::Mission.eMissionMode.Deploy:
            case global::Mission.eMissionMode.DeployFastRope:
                SafeZone drop = Zone<SafeZone>("DropZone", "Untagged", 40f);
                for (int i = 0; i < targets; i++)
                    Soldier(-3f - 1f * i, drop);
                break;
            case global::Mission.eMissionMode.Cargo:
                for (int i = 0; i < targets; i++)
                    Cargo("Cargo" + i, new Vector3(30f + 6f * i, 0.75f, 0f), home.gameObject);
                break;
            case global::Mission.eMissionMode.Build:
                for (int i = 0; i < targets; i++)
                {
                    BuildPoint site = Zone<BuildPoint>("BuildPoint" + i, "Untagged", 40f + 10f * i);
                    site.matchingCargo = Cargo("Piece" + i, new Vector3(40f + 10f * i, 0.75f, 0f), site.gameObject, site.transform);
                    cargos.Add(site.matchingCargo);
                }
                break;
            case global::Mission.eMissionMode.CloseAirSupport:
                defended = Make<TargetOjectContainer>("Defended");
                defended.transform.position = new Vector3(-20f, 0f, 0f);
                Make<TargetObject>("Bunker", null, defended.transform);
                enemyConvoys = new ConvoyManager[] { EnemyConvoy(0, -70f), EnemyConvoy(1, -90f) };
                break;
            case global::Mission.eMissionMode.Escort:
            case global::Mission.eMissionMode.AttackSupply:
                targetConvoys = new[] { Convoy(mode == global::Mission.eMissionMode.Escort, targets) };
                break;
        }

        Tutorial tutorial = null;
        if (level == 1)
        {
            tutorial = Make<Tutorial>("Tutorial", t =>
            {
                t.tutorialSafeZone = checkpoints[0];
                t.tutorialBaseZone = home;
                t.TakeOffButtons = new GameObject[0];
                Prefabs.Fill(t.gameObject);
                t.CPButton.SetActive(false);
            });
            Prefabs.Child(tutorial.gameObject, "enemies").SetActive(false);
        }
        if (mission.IsAttackMission() || level == 1)
        {
            int n = level == 1 ? 3 : targets;
            for (int i = 0; i < n; i++)
                Tank(-40f - 12f * i, true, tutorial != null ? tutorial.transform.Find("enemies") : null, i == 0 && tutorial == null);
        }

        List<Transform> dogtags = new List<Transform>();
        for (int i = 0; i < 8; i++)
        {
            Transform place = new GameObject("dogtag" + i).transform;
            place.position = new Vector3(-70f + 20f * i, 3f, 0f);
            dogtags.Add(place);
        }

        GameObject rope = Prefabs.Rope();
        Make<GameManager>("GameManager", gm =>
        {
            gm.p_HUD = Prefabs.Hud();
            gm.control = GameManager.cMode.Hold;
            gm.ropePrefabs = new List<GameObject> { rope, rope, rope, rope };
            gm.dogtagPlaces = dogtags;
            gm.cargos = cargos;
            gm.cargoStartPoint = cargoStart;
            gm.enemiConvoys = enemyConvoys;
            gm.targetConvoys = targetConvoys;
            gm.flag = new GameObject[0];
            gm.flagPos = new Transform[0];
            gm.toBeDefended = defended;
            if (mission.AmbientType == global::Mission.eAmbient.Storm)
            {
                gm.thunder = Make<ThunderManager>("Thunder", t => t.rain = Prefabs.Child<ParticleSystem>(t.gameObject, "rain"));
                gm.maxWindSpeed = 1f;
            }
            gm.gameObject.AddComponent<CameraManager>().groundLayer = 1 << Prefabs.GroundLayer;
        });
        Game(tutorial);
    }
}
