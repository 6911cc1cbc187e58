using UnityEngine;

/// <summary>
/// Lives across scene loads (one instance). Refills fuel: while User.Lifes is below 10, one unit comes
/// every RefillSeconds of real time; Counter is the seconds left to the next unit.
/// </summary>
public class TimeManager : MonoBehaviour
{
    public const float RefillSeconds = 600f;

    public static TimeManager Instance;

    public float Counter = RefillSeconds;
    /// <summary>Missions from level 6 up started in this run (GameManager counts them).</summary>
    public int playTimes;
    /// <summary>Set until GameManager has shown the in-game offer once.</summary>
    public bool showOfferPopup = true;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (User.Lifes >= User.MaxLifes || User.HasIAP_fuel)
        {
            Counter = RefillSeconds;
            return;
        }

        Counter -= Time.unscaledDeltaTime;
        if (Counter <= 0f)
        {
            Counter += RefillSeconds;
            User.Lifes++;
            User.Save(true);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
