using UnityEngine;

/// <summary>
/// Weather of storm missions, carried in front of the camera by GameManager: rain (or sand) and,
/// in rain, lightning now and then that brightens the scene and sounds thunder.
/// </summary>
public class ThunderManager : MonoBehaviour
{
    public ParticleSystem rain;
    public GameObject sand;
    public float darkness = 0.6f;
    public float minLightningTime = 5f;
    public float maxLightningTime = 15f;

    float nextLightning;
    float flash;

    void Start()
    {
        if (rain) rain.Play();
        if (sand) sand.SetActive(true);
        CGame.Instance.LightIntensity = darkness;
        nextLightning = Random.Range(minLightningTime, maxLightningTime);
    }

    void Update()
    {
        // A sandstorm brings no lightning.
        if (sand || CGame.gameManager == null || CGame.gameManager.State != GameManager.eState.inprogress)
            return;

        nextLightning -= Time.deltaTime;
        if (nextLightning <= 0f)
        {
            nextLightning = Random.Range(minLightningTime, maxLightningTime);
            flash = 1f;
            CGame.gameManager.PlayThunderSound();
        }
        // A flash doubles the light and fades within half a second.
        flash = Mathf.Max(0f, flash - Time.deltaTime * 2f);
        CGame.Instance.LightIntensity = darkness * (1f + flash);
    }
}
