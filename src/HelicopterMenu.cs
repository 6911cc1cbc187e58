/*
 * Displays a helicopter in a menu: its body is frozen in place, its rotors spin and random weapons
 * are mounted on it. Start freezes the Rigidbody, samples its speed once for the rotor rate and
 * calls AddWeapons. AddWeapons fills the main mount group and three wing groups. Before each
 * group, RandWeapon writes one random type into the shared static weptype, so every weapon in a
 * group is the same kind.
 */
using UnityEngine;

public class HelicopterMenu : MonoBehaviour
{
    public Transform rotorMain;
    public Transform rotorSecondary;
    public float velocity;
    public HelicopterInfo.eType Type;
    public HelicopterInfo.ePurpose Purpose;
    public GameObject playable;

    /// <summary>
    /// Default right and left offsets; inspector values replace them, and an empty array skips that
    /// wing group.
    /// </summary>
    public Vector3[] WingInnerWeaponPositions = { Vector3.right, Vector3.left };
    public Vector3[] WingMiddleWeaponPositions = { Vector3.right, Vector3.left };
    public Vector3[] WingOuterWeaponPositions = { Vector3.right, Vector3.left };
    public Vector3[] MainWeaponPositions;
    private Rigidbody rb;

    /// <summary>
    /// These statics are shared by every HelicopterMenu. AddWeapons sizes the array to this
    /// model's positions and resets count, then fills slots from index 0.
    /// </summary>
    static HeliWeapon[] heliweapons = new HeliWeapon[10];
    static int count = 0;

    /// <summary>
    /// Main-mount rotation for attack helicopters; odd indices add 180 degrees of yaw, giving (0,
    /// 90, 0).
    /// </summary>
    static Vector3 rot = new Vector3(0, -90, 0);
    /// <summary>
    /// Used for main mounts of non-attack helicopters, while wing mounts use the same angles as a
    /// literal.
    /// </summary>
    static Vector3 rotAttacker = new Vector3(0,180,180);

    static WeaponInfo.eType weptype = WeaponInfo.eType.None;

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Sampled once, so the rotor rate does not follow later speed changes.
        velocity = rb.velocity.magnitude;

        rb.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;

        AddWeapons();
    }

    // Update is called once per frame
    void Update()
    {
        if (rotorMain != null)
        {
            // Degrees per second are velocity*100+1000, so a still body gives 1000 and a speed of
            // 5 gives 1500; the second rotor uses the negation to spin the other way.
            rotorMain.Rotate(Vector3.up * (Time.deltaTime * (velocity * 100 + 1000)));
        }

        if (rotorSecondary != null)
        {
            rotorSecondary.Rotate(Vector3.up * (Time.deltaTime * (-velocity * 100 - 1000)));
        }
    }

    public void AddWeapons()
    {
        count = 0;
        // Sized to the total of all four position arrays: 2 main mounts plus 2 per wing group
        // gives 8 slots, and count ends at 8.
        heliweapons = new HeliWeapon[MainWeaponPositions.Length + WingInnerWeaponPositions.Length + WingMiddleWeaponPositions.Length + WingOuterWeaponPositions.Length];
        if (MainWeaponPositions.Length > 0)
        {
            // Main mounts draw from the nose set for attack helicopters and the door-mounted set
            // otherwise.
            RandWeapon(Purpose, false);

            for (int i = 0; i < MainWeaponPositions.Length; i++)
            {
                // This local shadows the static rot, which is why the static one is written as
                // HelicopterMenu.rot.
                Vector3 rot;
                if (Purpose == HelicopterInfo.ePurpose.Attack)
                {
                    // Even indices use (0,-90,0) and odd ones (0,90,0), so paired mounts face
                    // opposite sides.
                    rot = i % 2 == 0 ? HelicopterMenu.rot : HelicopterMenu.rot + new Vector3(0, 180, 0);
                }
                else
                {
                    rot = rotAttacker;
                }
                HeliWeapon w = Instantiate(Storage.Instance.GetWeaponPrefab(weptype), transform.position + MainWeaponPositions[i], Quaternion.Euler(rot));
                // After parenting, the local position and rotation are reassigned so placement is
                // relative to playable rather than the world pose given to Instantiate.
                w.transform.parent = playable.transform;
                w.transform.localPosition = MainWeaponPositions[i];
                w.transform.localRotation = Quaternion.Euler(rot);

                // Attack mounts get a fixed (30,0,0); the others keep their mount rotation.
                w.originalRotation = Purpose == HelicopterInfo.ePurpose.Attack ? new Vector3(30, 0, 0) : rot;

                heliweapons[count] = w;
                count++;
            }
        }

        if (WingInnerWeaponPositions.Length > 0)
        {
            // Each wing group draws its own type, so the inner, middle and outer pairs may differ.
            RandWeapon(HelicopterInfo.ePurpose.Attack, true);

            foreach (var item in WingInnerWeaponPositions)
            {
                AddSideWeapon(item);
            }
        }

        if (WingMiddleWeaponPositions.Length > 0)
        {
            RandWeapon(HelicopterInfo.ePurpose.Attack, true);

            foreach (var item in WingMiddleWeaponPositions)
            {
                AddSideWeapon(item);
            }
        }

        if (WingOuterWeaponPositions.Length > 0)
        {
            RandWeapon(HelicopterInfo.ePurpose.Attack, true);

            foreach (var item in WingOuterWeaponPositions)
            {
                AddSideWeapon(item);
            }
        }
    }

    void RandWeapon(HelicopterInfo.ePurpose purpose = HelicopterInfo.ePurpose.Attack, bool attack = true)
    {
        if (attack)
        {
            // Random.Range with int arguments excludes the upper bound, giving 1 to 4 here and 1
            // to 3 below, so every case is reachable and weptype is always reassigned.
            switch (Random.Range(1, 5))
            {
                case 1:
                    weptype = WeaponInfo.eType.TOW;
                    break;
                case 2:
                    weptype = WeaponInfo.eType.Rocket;
                    break;
                case 3:
                    weptype = WeaponInfo.eType.Gunpod;
                    break;
                case 4:
                    weptype = WeaponInfo.eType.GunpodGatling;
                    break;
            }
        }
        else
        {
            switch (Random.Range(1, 4))
            {
                case 1:
                    weptype = purpose == HelicopterInfo.ePurpose.Attack ? WeaponInfo.eType.Minigun : WeaponInfo.eType.MinigunDoorMounted;
                    break;
                case 2:
                    weptype = purpose == HelicopterInfo.ePurpose.Attack ? WeaponInfo.eType.M60 : WeaponInfo.eType.M60DoorMounted;
                    break;
                case 3:
                    weptype = purpose == HelicopterInfo.ePurpose.Attack ? WeaponInfo.eType.GrenadeLauncherNose : WeaponInfo.eType.GrenadeLauncherDoorMounted;
                    break;
            }
        }
    }

    /// <summary>
    /// Relies on weptype having been set by the preceding RandWeapon call and on count staying
    /// within the array that AddWeapons sized.
    /// </summary>
    void AddSideWeapon(Vector3 pos)
    {
        HeliWeapon wing = Instantiate(Storage.Instance.GetWeaponPrefab(weptype), transform.position + pos, Quaternion.Euler(0, 180, 180));
        wing.transform.parent = playable.transform;
        wing.transform.localPosition = pos;
        wing.transform.localRotation = Quaternion.Euler(0, 180, 180);

        heliweapons[count] = wing;
        count++;
    }
}
