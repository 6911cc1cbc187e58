/*
 * Builds the objects the scenes refer to as in-memory prefabs, kept in a name-keyed cache. Get
 * creates each root with Engine.CreatePrefab, stores it, runs its builder, and then calls Fill.
 * Fill gives the still-null serialized fields of the game's own components defaults and blank
 * placeholders. Builders use Child, Add and Numbered to grow a hierarchy by path while reusing
 * children and components that already exist, and they call other Get-based builders, so nested
 * prefabs are cached under their own names. The gameplay builders put objects on the layer
 * constants, and LayerMatrix sets the collision rules between those layers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs the scenes point at: built once per engine run (kept out of the scene by
/// Engine.CreatePrefab) and rebuilt after Engine.Reset.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Keyed by prefab name, so each builder runs once per name until its cached object is
    /// destroyed.
    /// </summary>
    static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

    /// <summary>The prefab called name, built by build on first use.</summary>
    public static GameObject Get(string name, Action<GameObject> build, bool blanks = true)
    {
        // Unity's bool conversion of a destroyed object is false, so a cached entry whose object
        // was destroyed falls through and is rebuilt.
        if (cache.TryGetValue(name, out GameObject go) && go)
            return go;
        go = Engine.CreatePrefab(name);
        // Cached before build runs, so a nested Get of the same name during the build returns this
        // object instead of starting the build again.
        cache[name] = go;
        build(go);
        // Runs after the builder, so fields the builder set are kept and only fields still null
        // get defaults or blanks.
        Fill(go, blanks);
        return go;
    }

    public static T Get<T>(string name, Action<GameObject, T> build = null) where T : Component
    {
        // The component is added to the root (or reused) before build sees it; on later calls the
        // builder is skipped and the cached root's component is returned.
        return Get(name, go => { T c = Add<T>(go); build?.Invoke(go, c); }).GetComponent<T>();
    }

    /// <summary>The child at path ("a/b"), made when missing.</summary>
    public static GameObject Child(GameObject parent, string path, params Type[] components)
    {
        Transform t = parent.transform;
        // Each path part is looked up among the current node's direct children. For example
        // "lightgray/timer/LifesTimer" creates up to three nested objects and returns the last.
        foreach (string part in path.Split('/'))
        {
            Transform c = t.Find(part);
            if (c == null)
            {
                c = new GameObject(part).transform;
                // With worldPositionStays false, the new child keeps its default local position,
                // rotation and scale under the parent.
                c.SetParent(t, false);
            }
            t = c;
        }
        // Components are added only when absent, so repeated calls for the same path do not stack
        // duplicates.
        foreach (Type type in components)
            if (t.gameObject.GetComponent(type) == null)
                t.gameObject.AddComponent(type);
        return t.gameObject;
    }

    public static T Child<T>(GameObject parent, string path) where T : Component
    {
        return Add<T>(Child(parent, path));
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        // Get-or-add: returns the existing T when there is one, so builders can call it repeatedly
        // without piling up components.
        return c != null ? c : go.AddComponent<T>();
    }

    /// <summary>Children "1".."n" under a dogtag row, hidden until found.</summary>
    public static GameObject Numbered(GameObject row, int n)
    {
        // With n = 5 this makes children "1" to "5", each inactive; children that already exist
        // are reused and deactivated again.
        for (int i = 1; i <= n; i++)
            Child(row, i.ToString()).SetActive(false);
        return row;
    }

    /// <summary>
    /// Gives the null serialized fields of the game's components under root what Unity's
    /// serializer gives them: empty arrays and lists, new [Serializable] objects; with blanks,
    /// also a blank placeholder for each null reference: an engine component or GameObject
    /// becomes a child named after the field, a sprite, material or font a blank one, an empty
    /// sprite list twenty blanks. Fields of the game's own types are the builders' job.
    /// </summary>
    public static void Fill(GameObject root, bool blanks = true)
    {
        // The true argument includes inactive objects, which matters because many builders
        // deactivate children such as ammo rounds and wrecks.
        foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Only components from the game's assembly are touched; Unity's own UI and physics
            // components are left as built.
            if (mb.GetType().Assembly != typeof(CGame).Assembly)
                continue;
            // Walks from the concrete type up to MonoBehaviour with DeclaredOnly, so private
            // fields of base classes are visited at the type that declares them.
            for (Type type = mb.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Matches Unity's serialization rule: a field counts when it is public or
                    // marked SerializeField, and is not marked NonSerialized.
                    if (f.GetCustomAttribute<NonSerializedAttribute>() != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    object value = f.GetValue(mb);
                    // A null array becomes an empty one. A null Sprite[] therefore reaches the
                    // sprite check below as an empty array and is still replaced by blanks.
                    if (value == null && f.FieldType.IsArray)
                        f.SetValue(mb, value = Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (value == null && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(string)
                        && (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) || f.FieldType.GetCustomAttribute<SerializableAttribute>() != null && f.FieldType.IsClass && f.FieldType.Assembly == typeof(CGame).Assembly)
                        && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(mb, value = Activator.CreateInstance(f.FieldType));
                    // Without blanks, only the empty arrays, lists and new serializable objects
                    // above are given.
                    if (!blanks)
                        continue;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                    {
                        // The as-cast with Unity's bool test treats both null and destroyed
                        // references as empty.
                        if (!(value as UnityEngine.Object))
                        {
                            object blank = Blank(f.FieldType, mb.gameObject, f.Name);
                            // Blank returns null for the game's own types and for abstract types;
                            // such fields are left as they are.
                            if (blank != null)
                                f.SetValue(mb, blank);
                        }
                    }
                    else if (f.FieldType == typeof(Sprite[]) && (value == null || ((Sprite[])value).Length == 0))
                        f.SetValue(mb, Sprites(20, f.Name).ToArray());
                    else if (f.FieldType == typeof(List<Sprite>) && (value == null || ((List<Sprite>)value).Count == 0))
                        f.SetValue(mb, Sprites(20, f.Name));
                }
            }
        }
    }

    /// <summary>n blank sprites named name0, name1...</summary>
    public static List<Sprite> Sprites(int n, string name)
    {
        List<Sprite> list = new List<Sprite>();
        // Names run from name0 to name(n-1); Sprites(6, "dogtags") gives dogtags0 to dogtags5.
        for (int i = 0; i < n; i++)
            list.Add(new Sprite { name = name + i });
        return list;
    }

    static object Blank(Type type, GameObject owner, string name)
    {
        // Fields whose type is from the game's assembly are left for the builders to set.
        if (type.Assembly == typeof(CGame).Assembly)
            return null;
        if (type == typeof(GameObject))
            return Child(owner, name);
        if (typeof(Component).IsAssignableFrom(type))
        {
            // Renderer and Collider are abstract, so concrete MeshRenderer and BoxCollider stand
            // in; any other abstract component type gets nothing.
            if (type == typeof(Renderer)) type = typeof(MeshRenderer);
            if (type == typeof(Collider)) type = typeof(BoxCollider);
            if (type.IsAbstract) return null;
            GameObject go = Child(owner, name);
            // Transform cannot be added as a component, so the child's own transform is returned;
            // for other types an existing component on the child is reused.
            return type == typeof(Transform) ? go.transform : go.GetComponent(type) != null ? go.GetComponent(type) : go.AddComponent(type);
        }
        if (type.IsAbstract || type == typeof(UnityEngine.Object))
            return null;
        // Other Unity objects, such as sprites, materials and fonts, are created with the
        // nonPublic flag and named after the field they fill.
        UnityEngine.Object blank = (UnityEngine.Object)Activator.CreateInstance(type, true);
        blank.name = name;
        return blank;
    }

    // ---- screens (each a prefab, instantiated by PopupLayer/MenuLayer) ----

    static T Screen<T>(string name, Action<GameObject, T> build = null) where T : Component
    {
        // The RectTransform is added before the screen's own build runs, so the screen's children
        // are created under a UI transform.
        return Get<T>(name, (go, c) => { Add<RectTransform>(go); build?.Invoke(go, c); });
    }

    public static PopupLayer PopupLayer()
    {
        // Each screen is its own cached prefab assigned to a layer field; PopupLayer and MenuLayer
        // instantiate them from these fields.
        return Get<PopupLayer>("PopupLayer", (go, p) =>
        {
            p.p_MissionCompletedGUI = Screen<MissionCompletedGUI>("MissionCompletedGUI", (g, s) =>
            {
                s.LocalizableTexts = Labels(g, "MISSION_COMPLETED", "REWARD");
                // Three star children; Show counts how many are active to report stars as n/3.
                s.stars = new[] { Child(g, "star1"), Child(g, "star2"), Child(g, "star3") };
                s.dogtags = Numbered(Child(g, "dogtags"), 5);
            });
            p.p_MissionFailedGUI = Screen<MissionFailedGUI>("MissionFailedGUI", (g, s) =>
            {
                s.LocalizableTexts = Labels(g, "MISSION_FAILED");
                s.dogtags = Numbered(Child(g, "dogtags"), 5);
            });
            p.p_PauseGUI = Screen<PauseGUI>("PauseGUI", (g, s) =>
            {
                s.LocalizableTexts = Labels(g, "PAUSE");
                s.dogtags = Numbered(Child(g, "dogtags"), 5);
            });
            p.p_OptionsGUI = Screen<OptionsGUI>("OptionsGUI", (g, s) =>
            {
                // The options screen keeps its labels on a separate TextLocalizer component rather
                // than on the screen component.
                Add<Localizables.TextLocalizer>(g).LocalizableTexts = Labels(g, "OPTIONS");
                Child(g, "btn_cloudsave/button2", typeof(Image));
                Child(g, "btn_cloudsave/led", typeof(Image));
            });
            p.p_CreditsGUI = Screen<CreditsGUI>("CreditsGUI");
            p.p_LoadingGUI = Screen<LoadingGUI>("LoadingGUI");
            p.p_CongratPopupGUI = Screen<CongratPopupGUI>("CongratPopupGUI");
            p.p_PurchaseLoadingGUI = Screen<PurchaseLoadingGUI>("PurchaseLoadingGUI");
            p.p_InfoPopupGUI = Screen<InfoPopupGUI>("InfoPopupGUI");
            p.p_TutorialGUI = Screen<TutorialGUI>("TutorialGUI", (g, s) =>
            {
                // Every public TutorialGUI field whose name starts with "border" gets an object
                // named after the field, with a TextHolder child; the field is set to the border
                // object, which is the TextHolder's parent.
                foreach (FieldInfo f in typeof(TutorialGUI).GetFields().Where(f => f.Name.StartsWith("border")))
                    f.SetValue(s, Child(g, f.Name + "/TextHolder").transform.parent.gameObject);
            });
            p.p_TutorialSuccessGUI = Screen<TutorialSuccessGUI>("TutorialSuccessGUI");
            p.p_ControlHintGUI = Screen<ControlHintGUI>("ControlHintGUI");
            p.p_CheckpointGUI = Screen<CheckpointGUI>("CheckpointGUI", (g, s) =>
            {
                s.LocalizableTexts = Labels(g, "CHECKPOINT");
                s.Panel = Child(g, "lightgray");
                // The hand under the ammo panel's money button starts hidden.
                Child(g, "lightgray/AmmoPanel/Money.Button/hand").SetActive(false);
                s.LifesTimer = Child<Text>(g, "lightgray/timer/LifesTimer");
                s.TakeOFFButtons = new[] { Child(g, "lightgray/btn_takeoff1"), Child(g, "lightgray/btn_takeoff2") };
            });
            p.p_MissionDetailsGUI = Screen<MissionDetailsGUI>("MissionDetailsGUI", (g, s) =>
            {
                s.RewardText = Child<Text>(g, "Folder/Reward/RewardText");
                s.RewardAmmount = Child<Text>(g, "Folder/Reward/RewardAmmount");
                s.timeLimit = Child<Text>(g, "Folder/Time/timeLimit");
            });
            p.p_ShopPopupGUI = Screen<ShopPopupGUI>("ShopPopupGUI", (g, s) => s.Timeleft = Child<Text>(g, "timer/Timeleft"));
            p.p_dialogGUI = Screen<DialogGUI>("DialogGUI");
            p.p_OutOfFuelGUI = Screen<OutOfFuelGUI>("OutOfFuelGUI");
            p.p_WaitGUI = Screen<WaitGUI>("WaitGUI");
            p.p_OfferGUI = Screen<IngameOfferGUI>("IngameOfferGUI", (g, s) =>
                typeof(IngameOfferGUI).GetField("Offers", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(s, new[] { Child(g, "offer1"), Child(g, "offer2"), Child(g, "offer3") }));
        });
    }

    public static MenuLayer MenuLayer()
    {
        return Get<MenuLayer>("MenuLayer", (go, m) =>
        {
            m.p_MainMenuGUI = Screen<MainMenuGUI>("MainMenuGUI", (g, s) => s.Timeleft = Child<Text>(g, "timer/Timeleft"));
            m.p_StartGameGUI = Screen<StartGameGUI>("StartGameGUI", (g, s) => Child<HeliRotator>(g, "rotator"));
            m.p_SelectMissionGUI = Screen<SelectMissionGUI>("SelectMissionGUI", (g, s) =>
            {
                // A 4200 by 600 map inside a 1000 by 600 scroll area and frame, so the map is
                // wider than its view and can scroll.
                s.mapRect = Child<RectTransform>(g, "map");
                s.mapRect.sizeDelta = new Vector2(4200f, 600f);
                s.mapScrollRect = Child<ScrollRect>(g, "scroll");
                Add<RectTransform>(s.mapScrollRect.gameObject).sizeDelta = new Vector2(1000f, 600f);
                RectTransform frame = Child<RectTransform>(g, "frame");
                frame.sizeDelta = new Vector2(1000f, 600f);
                // mapFrame is non-public, so it is set through reflection.
                typeof(SelectMissionGUI).GetField("mapFrame", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(s, frame);
                // Six dogtag sprites; Show reports each mission's dogtag as its sprite's index in
                // this list.
                s.dogTagSprites = Sprites(6, "dogtags");
                // One item per level from 1 to CGame.LEVELCOUNT, placed 100 units apart; level 3
                // sits at (300, 300).
                for (int i = 1; i <= CGame.LEVELCOUNT; i++)
                {
                    GameObject item = Child(s.mapRect.gameObject, "mission" + i, typeof(RectTransform));
                    item.GetComponent<RectTransform>().anchoredPosition = new Vector2(100f * i, 300f);
                    // Fill runs on the whole SelectMissionGUI prefab after this builder, so item
                    // fields left unset here, like those Show reads, get blank children or
                    // defaults then.
                    SelectMissionItemGUI it = item.AddComponent<SelectMissionItemGUI>();
                    it.stars = new[] { Child(item, "star1"), Child(item, "star2"), Child(item, "star3") };
                    Child(item, "completed.Image");
                    Child(item, "marker", typeof(Image));
                    Child(item, "dogtag", typeof(Image));
                }
            });
        });
    }

    public static HUD Hud()
    {
        return Get<HUD>("HUD", (go, h) =>
        {
            // Show prints the HUD section only while this Canvas is enabled.
            Add<Canvas>(go);
            h.radar = Child<Radar>(go, "radar");
            Child(go, "radar/leftarrow");
            // The radar blip is a separate cached prefab named "blip", built before the HUD is
            // finished.
            h.radar.p_blip = Get<Image>("blip");
        });
    }

    // ---- gameplay prefabs ----

    /// <summary>
    /// The project's layers (Player 8, Ground 9, DynamicEnemy 10 are named in LayerMask) and its
    /// collision matrix: the helicopter's sensors (awake triggers, weapon ranges) and its own
    /// bullets touch neither the helicopter nor pickups and zones; the enemies' rounds pass the enemies.
    /// </summary>
    public const int PlayerLayer = 8, GroundLayer = 9, EnemyLayer = 10, PlayerAmmoLayer = 11, SensorLayer = 12, PickupLayer = 13, EnemyAmmoLayer = 14;

    public static void LayerMatrix()
    {
        // These calls change Physics' global layer settings, and those settings persist after this
        // method returns.
        Physics.IgnoreLayerCollision(PlayerLayer, PlayerAmmoLayer);
        Physics.IgnoreLayerCollision(EnemyLayer, EnemyAmmoLayer);
        // The loop includes the sensor layer itself. Of the seven layers named here, sensors still
        // collide only with EnemyLayer.
        foreach (int l in new[] { PlayerLayer, GroundLayer, PlayerAmmoLayer, SensorLayer, PickupLayer, EnemyAmmoLayer })
            Physics.IgnoreLayerCollision(SensorLayer, l);
    }

    /// <summary>Screen labels set from their string keys (LocalizedData).</summary>
    static LocalizedData[] Labels(GameObject screen, params string[] ids)
    {
        // Each id gets a Text child named "label_" plus the id, so "MISSION_COMPLETED" maps to
        // label_MISSION_COMPLETED.
        return ids.Select(id => new LocalizedData { ID = id, textObject = Child<Text>(screen, "label_" + id) }).ToArray();
    }

    public static Helicopter Helicopter(HelicopterInfo.eType type)
    {
        // Each helicopter type has its own cache entry, such as "Helicopter_" followed by the type
        // name.
        return Get<Helicopter>("Helicopter_" + type, (go, h) =>
        {
            go.tag = "Player";
            go.layer = PlayerLayer;
            // When the settings have no entry for this type, the builder falls back to purpose
            // Multi, 100 health and 4 seats.
            HelicopterInfo info = GameSettings.GetHelicopterInfo(type);
            h.Type = type;
            h.Purpose = info != null ? info.Purpose : HelicopterInfo.ePurpose.Multi;
            Rigidbody rb = Add<Rigidbody>(go);
            rb.mass = 4f;
            rb.drag = 0.3f;
            rb.angularDrag = 2f;
            h.playable = Child(go, "playable");
            h.playable.tag = "Player";
            h.playable.layer = PlayerLayer;
            BoxCollider box = Add<BoxCollider>(h.playable);
            box.size = new Vector3(3f, 1.5f, 3f);
            box.center = new Vector3(0f, 0.75f, 0f);
            h.rotorMain = Child(h.playable, "rotorMain").transform;
            h.rotorSecondary = Child(h.playable, "rotorSecondary").transform;
            h.destroyed = Child(go, "destroyed");
            Add<Rigidbody>(Child(h.destroyed, "wreck")).isKinematic = true;
            h.destroyed.SetActive(false);
            // A bit mask of the ground layer alone: 1 << 9 is 512.
            h.groundLayer = 1 << GroundLayer;
            h.liftForce = 10f;
            h.torqueForce = 6f;
            h.proTorqueForce = 8f;
            h.maxRot = 30f;
            h.maxDeTorque = 10f;
            h.maxHealth = info != null ? info.Health : 100f;
            h.MainWeaponPositions = new[] { new Vector3(0.8f, 0.5f, 0.5f), new Vector3(-0.8f, 0.5f, 0.5f) };
            // Math.Max ensures at least one seat even if the settings give zero slots.
            h.soldierCollector = Seats(Child(go, "SoldierCollector"), info != null ? Math.Max(info.Slots, 1) : 4, 2.5f);
            // Every object built so far, including the wreck and the seats, moves to the player
            // layer. The awake triggers are added afterwards so they keep the sensor layer.
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = PlayerLayer;
            h.awakeTriggers = new List<AwakeTrigger> { Trigger(go, AwakeTrigger.tType.Soldiers, 15f), Trigger(go, AwakeTrigger.tType.Enemies, 30f) };
        });
    }

    /// <summary>An awake trigger around owner: enemies coming into it attack owner, and drive up to keepDistance.</summary>
    public static AwakeTrigger Trigger(GameObject owner, AwakeTrigger.tType type, float radius)
    {
        // The child is named after the trigger type, for example "SoldiersTrigger".
        GameObject t = Child(owner, type + "Trigger");
        t.layer = SensorLayer;
        AwakeTrigger a = t.AddComponent<AwakeTrigger>();
        a.awakeType = type;
        a.awakeObject = owner;
        a.keepDistance = 8f;
        SphereCollider c = t.AddComponent<SphereCollider>();
        c.radius = radius;
        // The trigger sphere sits on the sensor layer, so under LayerMatrix it detects only
        // objects on the enemy layer among the project layers.
        c.isTrigger = true;
        return a;
    }

    /// <summary>A soldier collector with n seats and a trigger of the given radius.</summary>
    public static SoldierCollector Seats(GameObject go, int n, float radius)
    {
        SoldierCollector sc = Add<SoldierCollector>(go);
        sc.slots = new SoldierCollector.Slot[n];
        for (int i = 0; i < n; i++)
            sc.slots[i] = new SoldierCollector.Slot { position = Child(go, "slot" + i).transform };
        SphereCollider c = Add<SphereCollider>(go);
        c.radius = radius;
        c.isTrigger = true;
        return sc;
    }

    public static HelicopterMenu MenuHelicopter(HelicopterInfo.eType type)
    {
        // Menu helicopters are cached under a separate "_menu" name, so they never share the
        // gameplay helicopter's cache entry.
        return Get<HelicopterMenu>("Helicopter_" + type + "_menu", (go, h) =>
        {
            HelicopterInfo info = GameSettings.GetHelicopterInfo(type);
            h.Type = type;
            h.Purpose = info != null ? info.Purpose : HelicopterInfo.ePurpose.Multi;
            // Gravity is off on the menu helicopter so it stays where it is placed.
            Add<Rigidbody>(go).useGravity = false;
            h.playable = Child(go, "playable");
            h.MainWeaponPositions = new[] { new Vector3(0.8f, 0.5f, 0.5f), new Vector3(-0.8f, 0.5f, 0.5f) };
        });
    }

    public static HeliWeapon Weapon(WeaponInfo.eType type)
    {
        return Get<HeliWeapon>("Weapon_" + type, (go, w) =>
        {
            w.Type = type;
            w.rateOfFire = 4f;
            w.fireDistance = 25f;
            w.fireCone = 1f;
            // the gun that turns to the target, with its muzzle and the ammo box the shots leave from
            w.otherTransform = Child(go, "gun").transform;
            w.muzzleMesh = Child(go, "gun/muzzle", typeof(MeshRenderer)).transform;
            // The weapon root is a trigger sphere on the sensor layer and acts as its range; the
            // sphere keeps its default radius while fireDistance is set to 25.
            go.layer = SensorLayer;
            SphereCollider range = Add<SphereCollider>(go);
            range.isTrigger = true;
            w.ammoBox = Child(go, "gun/ammoBox").transform;
            // Twelve rounds on the player ammo layer with speed 60 and life 1; damage is 60 for
            // Rocket and TOW and 10 for other types.
            Shells(w.ammoBox.gameObject, 12, type, PlayerAmmoLayer, 60f, 1f, type == WeaponInfo.eType.Rocket || type == WeaponInfo.eType.TOW ? 60f : 10f);
        });
    }

    /// <summary>An enemy machine gun at path under owner, its rounds waiting in its ammo box.</summary>
    public static EnemyMG MG(GameObject owner, string path, Vector3 at)
    {
        // Not cached: each call builds the gun directly into owner at path.
        EnemyMG mg = Child<EnemyMG>(owner, path);
        mg.transform.localPosition = at;
        mg.rateOfFire = 2f;
        mg.fireCone = 3f;
        mg.muzzleMesh = Child(mg.gameObject, "muzzle", typeof(MeshRenderer)).transform;
        mg.ammoBox = Child(mg.gameObject, "ammoBox").transform;
        // Eight rounds on the enemy ammo layer, so under LayerMatrix they pass through enemies.
        Shells(mg.ammoBox.gameObject, 8, WeaponInfo.eType.Enemy_Shot, EnemyAmmoLayer, 40f, 1.5f, 1f);
        return mg;
    }

    /// <summary>An enemy rocket launcher at path under owner: its ammo box sits ahead of the holder, rockets homing.</summary>
    public static RocketShooter Launcher(GameObject owner, string path)
    {
        RocketShooter r = Child<RocketShooter>(owner, path);
        r.rocketHolder = Child(r.gameObject, "rocketHolder").transform;
        r.ammoBox = Child(r.gameObject, "rocketHolder/ammoBox").transform;
        // The ammo box is placed 2.5 units along the holder's local z axis.
        r.ammoBox.localPosition = new Vector3(0f, 0f, 2.5f);
        r.rateOfFire = 3f;
        r.targetLocked = true;
        // Three rockets, each with speed 15, life 3 and damage 10.
        Shells(r.ammoBox.gameObject, 3, WeaponInfo.eType.Enemy_Rocket, EnemyAmmoLayer, 15f, 3f, 10f);
        return r;
    }

    /// <summary>n projectiles (tag Projectile) waiting inactive in a weapon's ammo box.</summary>
    public static void Shells(GameObject box, int n, WeaponInfo.eType type, int layer, float speed, float life, float damage)
    {
        for (int i = 0; i < n; i++)
        {
            // Rounds are named ammo0 to ammo(n-1), and each carries a MeshRenderer and a
            // CapsuleCollider.
            GameObject a = Child(box, "ammo" + i, typeof(MeshRenderer), typeof(CapsuleCollider));
            CapsuleCollider shell = a.GetComponent<CapsuleCollider>();
            shell.radius = 0.15f;
            shell.height = 1f;
            // Direction 2 lays the capsule along the local z axis, the direction the round
            // travels.
            shell.direction = 2;
            a.tag = "Projectile";
            a.layer = layer;
            // Rounds are kinematic, so physics does not move them.
            Add<Rigidbody>(a).isKinematic = true;
            Ammo ammo = a.AddComponent<Ammo>();
            ammo.type = type;
            ammo.speed = speed;
            ammo.life = life;
            ammo.damage = damage;
            // Rounds start inactive and wait in the box until fired.
            a.SetActive(false);
        }
    }

    public static Dogtag Dogtag()
    {
        // The dogtag is a pickup-layer trigger sphere with radius 2.5.
        return Get<Dogtag>("Dogtag", (go, d) => { go.layer = PickupLayer; SphereCollider c = Add<SphereCollider>(go); c.radius = 2.5f; c.isTrigger = true; });
    }

    public static GameObject Coin()
    {
        return Get("coin", go =>
        {
            go.layer = PickupLayer;
            go.AddComponent<Coin>();
            Rigidbody rb = Add<Rigidbody>(go);
            rb.mass = 0.1f;
            // The coin's sphere is not a trigger, so with its light rigidbody it falls and
            // collides as a solid object.
            Add<SphereCollider>(go).radius = 0.3f;
        });
    }

    public static Vietcong EnemySoldier()
    {
        return Get<Vietcong>("Vietcong", (go, v) =>
        {
            Animation anim = Add<Animation>(go);
            // The "run" clip is empty, registered under the name "run", and also stored in
            // animRun.
            AnimationClip run = new AnimationClip { name = "run" };
            anim.AddClip(run, "run");
            v.animRun = new[] { run };
        });
    }

    /// <summary>The collector a fast-rope line carries (Resources "RopeCollector").</summary>
    public static GameObject RopeCollector()
    {
        // The collector is tagged "slot" and has two seats inside a 1.5 radius trigger.
        return Get("RopeCollector", go => { go.tag = "slot"; Seats(go, 2, 1.5f); });
    }

    /// <summary>A rope hanging from the helicopter: two segments and the hook with its collector.</summary>
    public static GameObject Rope()
    {
        return Get("Rope", go =>
        {
            // rope0 is the kinematic anchor. rope1 hangs 1.5 below it and the hook 3 below, each
            // joined to the piece above, and both hang without gravity.
            Rigidbody r0 = Child<Rigidbody>(go, "rope0");
            r0.isKinematic = true;
            Add<CharacterJoint>(r0.gameObject);
            Rigidbody r1 = Child<Rigidbody>(go, "rope1");
            r1.transform.localPosition = new Vector3(0f, -1.5f, 0f);
            r1.useGravity = false;
            Add<CharacterJoint>(r1.gameObject).connectedBody = r0;
            GameObject hook = Child(go, "hook");
            hook.transform.localPosition = new Vector3(0f, -3f, 0f);
            Rigidbody hr = Add<Rigidbody>(hook);
            hr.useGravity = false;
            Add<CharacterJoint>(hook).connectedBody = r1;
            SphereCollider hc = Add<SphereCollider>(hook);
            hc.radius = 1f;
            hc.isTrigger = true;
            Add<LineRenderer>(hook);
            CargoCollector cc = Add<CargoCollector>(hook);
            cc.ropes = new[] { r0.transform, r1.transform };
            cc.hookModel = Child(hook, "hookModel").transform;
            // mainTransform is non-public and is pointed at the rope's root through reflection.
            typeof(CargoCollector).GetField("mainTransform", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cc, go.transform);
        });
    }

    public static TimeManager TimeManager()
    {
        // No builder runs for TimeManager; Fill still gives its fields defaults and blanks.
        return Get<TimeManager>("TimeManager");
    }

    public static Soldier Soldier()
    {
        return Get<Soldier>("Soldier", (go, s) =>
        {
            go.tag = "Soldier";
            BoxCollider c = Add<BoxCollider>(go);
            c.size = new Vector3(0.5f, 1f, 0.5f);
            // The box centre is raised by half its height, so the trigger starts at the soldier's
            // feet.
            c.center = new Vector3(0f, 0.5f, 0f);
            c.isTrigger = true;
        });
    }
}
