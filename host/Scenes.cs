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
        Engine.RegisterScene((int)CGame.eApplicationLevel.menu, "Menu", Menu);
        Engine.RegisterScene((int)CGame.eApplicationLevel.tutorial, "tutorial", () => Mission((int)CGame.eApplicationLevel.tutorial));
        for (int i = (int)CGame.eApplicationLevel.mission1; i <= CGame.LEVELCOUNT; i++)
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

    /// <summary>The hidden wreck of a vehicle; its debris clears itself away a while after it shows.</summary>
    static GameObject Wreck(GameObject go)
    {
        GameObject wreck = Prefabs.Child(go, "destroyed");
        Prefabs.Child<DebrisDestroyer>(wreck, "debris").lifeTime = 10f;
        wreck.SetActive(false);
        return wreck;
    }

    /// <summary>
    /// An enemy to be destroyed: a box of the tag on the enemy layer with its body (upright), its
    /// alive model and its wreck; set gives it the rest before it wakes.
    /// </summary>
    static T Enemy<T>(string name, string tag, Vector3 position, Vector3 size, float life, Action<T> set, Transform parent = null) where T : EnemyController
    {
        GameObject go = Box(name, tag, position, size, false, parent);
        go.SetActive(false);
        go.layer = Prefabs.EnemyLayer;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 20f;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        T e = go.AddComponent<T>();
        e.mustBeDestroyed = true;
        e.life = life;
        e.alive = Prefabs.Child(go, "alive");
        e.destroyed = Wreck(go);
        set(e);
        Prefabs.Fill(go, false);
        go.SetActive(true);
        return e;
    }

    static TankController Tank(float x, Transform parent = null, bool armed = false)
    {
        return Enemy<TankController>("Tank", "Tank", new Vector3(x, 1f, 0f), new Vector3(3f, 2f, 4f), 100f, t =>
        {
            t.stationary = true;
            if (armed)
                t.rocketShooter = Prefabs.Launcher(t.gameObject, "turret");
        }, parent);
    }

    /// <summary>An enemy jeep with its machine gun; a stationary one is an MG emplacement.</summary>
    static JeepController Jeep(float x, bool stationary)
    {
        return Enemy<JeepController>(stationary ? "MGTurret" : "Jeep", "Jeep", new Vector3(x, 1f, 0f), new Vector3(2f, 2f, 3f), 40f, j =>
        {
            j.stationary = stationary;
            j.coinNum = 2;
            j.enemyMG = Prefabs.MG(j.gameObject, "alive/mg", new Vector3(0f, 1.5f, 0f));
        });
    }

    /// <summary>An enemy helicopter with its machine gun, hovering over where it starts.</summary>
    static HelicopterController EnemyHeli(float x)
    {
        return Enemy<HelicopterController>("EnemyHeli", "EnemyHeli", new Vector3(x, 6f, 0f), new Vector3(3f, 1.5f, 3f), 60f, h =>
        {
            h.GetComponent<Rigidbody>().mass = 4f;
            h.enemyMG = Prefabs.MG(h.gameObject, "alive/mount/mg", new Vector3(0f, -1f, 1.5f));
            h.enemyMG.transform.parent.localRotation = Quaternion.Euler(40f, 0f, 0f); // the gun's mount looks down
        });
    }

    /// <summary>
    /// The boss: a fortified tank whose guns come in stages (two machine guns, then a rocket
    /// launcher); each stage's mount rises out of the hull when the stage begins.
    /// </summary>
    static MultiTankController Boss(float x)
    {
        return Enemy<MultiTankController>("Boss", "Tank", new Vector3(x, 1.5f, 0f), new Vector3(6f, 3f, 8f), 150f, b =>
        {
            b.stationary = true;
            b.coinNum = 10;
            b.Stages = new List<MultiTankController.Stage>
            {
                Stage(b.gameObject, "guns", Prefabs.MG(b.gameObject, "alive/guns/mg0", new Vector3(1.5f, 0f, 0f)), Prefabs.MG(b.gameObject, "alive/guns/mg1", new Vector3(-1.5f, 0f, 0f))),
                Stage(b.gameObject, "launcher", Prefabs.Launcher(b.gameObject, "alive/launcher/rockets")),
            };
        });
    }

    /// <summary>A stage of the boss on its mount: weapons that can be shot (tag EnemyWeapon) and leave wrecks.</summary>
    static MultiTankController.Stage Stage(GameObject boss, string mount, params EnemyWeapon[] weapons)
    {
        Transform m = Prefabs.Child(boss, "alive/" + mount).transform;
        m.localPosition = new Vector3(0f, 2f, 0f);
        m.gameObject.AddComponent<BossWeaponSpawner>().start = Prefabs.Child(boss, "alive/" + mount + "_start").transform;
        foreach (EnemyWeapon w in weapons)
        {
            w.tag = "EnemyWeapon";
            w.gameObject.layer = Prefabs.EnemyLayer;
            w.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 1.5f);
            w.dead = Prefabs.Child(w.gameObject, "dead");
            w.dead.SetActive(false);
        }
        return new MultiTankController.Stage { weapons = weapons.ToList() };
    }

    /// <summary>A defended building: on the player's side (tag and layer), so the enemies' rounds hit it; its trigger sets them on it.</summary>
    static void Bunker(Transform parent, float x)
    {
        GameObject go = Box("Bunker", "Player", new Vector3(x, 1.5f, 0f), new Vector3(4f, 3f, 4f), false, parent);
        go.SetActive(false);
        go.layer = Prefabs.PlayerLayer;
        TargetObject t = go.AddComponent<TargetObject>();
        t.alive = Prefabs.Child(go, "alive");
        t.destroyed = Prefabs.Child(go, "destroyed");
        t.destroyed.SetActive(false);
        Prefabs.Trigger(go, AwakeTrigger.tType.Enemies, 25f);
        Prefabs.Fill(go, false);
        go.SetActive(true);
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
        Transform[] wps = xs.Select((x, i) => Box("wp" + i, "Waypoint", new Vector3(x, 1f, 0f), new Vector3(2f, 6f, 20f), true, holder.transform).transform).ToArray();
        foreach (Transform wp in wps)
            wp.gameObject.layer = Prefabs.PickupLayer; // no sensor takes it for a waypoint reached
        return wps;
    }

    /// <summary>
    /// A convoy vehicle: friendly ("Player", enemies near it attack it) to escort, or an enemy one
    /// ("Convoy") with its gun, and with seats and a soldier trigger when it takes soldiers away.
    /// </summary>
    static JeepConvoy ConvoyJeep(Transform convoy, string name, float x, bool friendly, bool capture)
    {
        GameObject go = Box(name, friendly ? "Player" : "Convoy", new Vector3(x, 1f, 0f), new Vector3(2f, 2f, 3f), false, convoy);
        go.layer = friendly ? Prefabs.PlayerLayer : Prefabs.EnemyLayer;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 5f;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        JeepConvoy j = go.AddComponent<JeepConvoy>();
        j.life = 40f;
        j.alive = Prefabs.Child(go, "alive");
        j.destroyed = Wreck(go);
        if (friendly)
            Prefabs.Trigger(go, AwakeTrigger.tType.Enemies, 20f);
        else
            j.enemyMG = Prefabs.MG(go, "alive/mg", new Vector3(0f, 1.5f, 0f));
        if (capture)
        {
            j.collector = Prefabs.Seats(Prefabs.Child(go, "collector"), 2, 1.5f);
            j.soldierTrigger = Prefabs.Child<SoldierCapturer>(go, "soldierTrigger");
            SphereCollider c = j.soldierTrigger.gameObject.AddComponent<SphereCollider>();
            c.radius = 8f;
            c.isTrigger = true;
            j.collector.gameObject.layer = j.soldierTrigger.gameObject.layer = Prefabs.SensorLayer;
        }
        Prefabs.Fill(go, false);
        return j;
    }

    /// <summary>
    /// The convoy (the root "ConvoyManager" the vehicles look up) of count vehicles from x along
    /// the route: friendly to escort, the enemy supply to stop, or vehicles that take soldiers
    /// away, a new one coming from x = spawn for each one lost.
    /// </summary>
    static ConvoyManager Convoy(bool friendly, int count, float x, float[] route, float? spawn = null)
    {
        bool capture = spawn.HasValue;
        return Make<ConvoyManager>("ConvoyManager", cm =>
        {
            cm.waypoints = Waypoints(cm.transform, route);
            GameObject convoy = Prefabs.Child(cm.gameObject, "convoy");
            typeof(ConvoyManager).GetField("newConvoy", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cm, convoy);
            for (int i = 0; i < count; i++)
                ConvoyJeep(convoy.transform, "Jeep" + i, x - 5f * i, friendly, capture);
            if (capture)
            {
                cm.convoyPrefabs = new[] { Prefabs.Get("HostageConvoy", g => ConvoyJeep(g.transform, "Jeep", 0f, false, true), false) };
                cm.convoySpawnPoint = Prefabs.Child(cm.gameObject, "spawn").transform;
                cm.convoySpawnPoint.position = new Vector3(spawn.Value, 0f, 0f);
            }
        });
    }

    /// <summary>
    /// An enemy convoy: an armed tank from x along the route, holding its fire until it comes
    /// into the zone around the route's end.
    /// </summary>
    static EnemyConvoyManager EnemyConvoy(string name, float x, params float[] route)
    {
        return Make<EnemyConvoyManager>(name, cm =>
        {
            cm.waypoints = Waypoints(cm.transform, route);
            cm.respawnCount = 0;
            TankController t = Tank(x, cm.transform, true);
            t.stationary = false;
            cm.members = new[] { t.gameObject };
            cm.memberPrefabs = new GameObject[0];
            cm.fireAllowedTrigger = Make<FireAllowedTrigger>("fireAllowed", f => Trigger(f.gameObject, route.Last(), 20f), cm.transform);
        });
    }

    /// <summary>A trigger zone across the mission area at x.</summary>
    static void Trigger(GameObject go, float x, float width)
    {
        go.transform.position = new Vector3(x, 0f, 0f);
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.size = new Vector3(width, 400f, 60f);
        c.isTrigger = true;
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
        // the borders of the mission area push back what comes into them; some scenery is left out on a slow device
        foreach (float side in new[] { -1f, 1f })
            Make<Border>("Border", b =>
            {
                Trigger(b.gameObject, 260f * side, 20f);
                b.gameObject.layer = Prefabs.PickupLayer;
                b.transform.rotation = Quaternion.Euler(0f, side < 0f ? 180f : 0f, 0f);
            }, map.transform);
        Make<DestroyOnSlowDevice>("palms", null, map.transform);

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
                if (mode == global::Mission.eMissionMode.Convoj) // enemy vehicles come for the soldiers and drive off with them, new ones from beyond the guns' reach of the base
                    Convoy(false, 2, 80f, new[] { 25f, 160f }, -40f);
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
                Bunker(defended.transform, -20f);
                enemyConvoys = new ConvoyManager[] { EnemyConvoy("EnemyConvoy0", -70f, -30f, -25f), EnemyConvoy("EnemyConvoy1", -90f, -30f, -25f) };
                break;
            case global::Mission.eMissionMode.Escort:
            case global::Mission.eMissionMode.AttackSupply:
                bool escort = mode == global::Mission.eMissionMode.Escort;
                // the escorted convoy starts at the base; the supply convoy out of the guns' reach from it, so the player must chase it
                ConvoyManager convoy = escort ? Convoy(true, targets, -6f, new[] { -30f, -90f, -150f }) : Convoy(false, targets, -40f, new[] { -80f, -130f, -190f });
                targetConvoys = new[] { convoy };
                if (escort)
                {
                    // an ambush ahead, hidden until the convoy (or the helicopter) comes by
                    enemyConvoys = new ConvoyManager[] { EnemyConvoy("Ambush", -125f, -100f, -95f) };
                    Make<ConvoyActivator>("ConvoyActivator", a => { a.objectToActivate = enemyConvoys[0].gameObject; Trigger(a.gameObject, -60f, 4f); }, convoy.transform);
                }
                break;
        }

        Tutorial tutorial = null;
        if (level == (int)CGame.eApplicationLevel.tutorial)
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
        if (level == (int)CGame.eApplicationLevel.tutorial)
        {
            for (int i = 0; i < 3; i++)
                Tank(-40f - 12f * i, tutorial.transform.Find("enemies"));
        }
        else if (mode == global::Mission.eMissionMode.PrecisionStrike && targets == 1)
            Boss(-60f);
        else if (mission.IsAttackMission())
        {
            // tanks, jeeps, MG emplacements and helicopters in turn
            for (int i = 0; i < targets; i++)
            {
                float x = -40f - 12f * i;
                switch (i % 4)
                {
                    case 0: Tank(x, null, true); break;
                    case 1: Jeep(x, false); break;
                    case 2: Jeep(x, true); break;
                    default: EnemyHeli(x); break;
                }
            }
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
