using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// In-flight display: goals saved of the total, seats taken, health, mission time, coins,
/// ammunition per weapon type of the fitted helicopter, dogtags found, and the radar.
/// </summary>
public class HUD : MonoBehaviour
{
    public Radar radar;
    public int coins;

    public Text savedText;
    public Text seatsText;
    public Text lifeText;
    public Text timeText;
    public Text coinsText;
    public Text ammoText;
    public Text dogtagsText;
    [Space(8)]
    public GameObject controlButtons;
    public GameObject weaponEmpty;

    private Dictionary<WeaponInfo.eType, int> maxAmmo = new Dictionary<WeaponInfo.eType, int>();
    private int savedMax, savedAct, heliMax, heliAct;
    private bool ammoEmpty;

    /// <summary>
    /// Full ammunition per weapon type fitted, filled by CollectAmmoTypes.
    /// </summary>
    public Dictionary<WeaponInfo.eType, int> MaxAmmo { get { return maxAmmo; } }

    public void Init()
    {
        radar = GetComponentInChildren<Radar>();
        controlButtons.SetActive(true);
        ShowWeaponEmpty(false);
        SetTime(0f);
        UpdateCoins();
        ShowDogtags();
    }

    public void SetSavedMax(int max)
    {
        savedMax = max;
        savedText.text = savedAct + "/" + savedMax;
    }

    public void SetSavedAct(int act)
    {
        savedAct = act;
        savedText.text = savedAct + "/" + savedMax;
    }

    public void SetHeliMax(int max)
    {
        heliMax = max;
        seatsText.text = heliAct + "/" + heliMax;
    }

    public void SetHeliAct(int act)
    {
        heliAct = act;
        seatsText.text = heliAct + "/" + heliMax;
    }

    /// <summary>
    /// Health as a share of the full health, shown in percent.
    /// </summary>
    public void SetLife(float ratio)
    {
        lifeText.text = Mathf.CeilToInt(Mathf.Clamp01(ratio) * 100f) + "%";
    }

    public void SetTime(float seconds)
    {
        timeText.text = string.Format("{0:00}:{1:00}", (int)seconds / 60, (int)seconds % 60);
    }

    /// <summary>
    /// Shows the coins owned plus those collected in this mission.
    /// </summary>
    public void UpdateCoins()
    {
        coins = User.coins + CGame.gameManager.CollectedCoins;
        coinsText.text = coins.ToString();
    }

    public void ShowDogtags()
    {
        dogtagsText.text = User.GetFoundDogtags(CGame.gameManager.mission.Level) + "/5";
    }

    public void HideControlButtons()
    {
        controlButtons.SetActive(false);
    }

    public void ShowWeaponEmpty(bool show)
    {
        weaponEmpty.SetActive(show);
    }

    private IEnumerable<HeliWeapon> Weapons()
    {
        GameManager gm = CGame.gameManager;
        foreach (List<HeliWeapon> list in new[] { gm.mainWeapons, gm.wingInnerWeapons, gm.wingMiddleWeapons, gm.wingOuterWeapons })
        {
            foreach (HeliWeapon w in list)
            {
                if (w != null)
                    yield return w;
            }
        }
    }

    /// <summary>
    /// Sums the full ammunition of the fitted weapons per type.
    /// </summary>
    public void CollectAmmoTypes()
    {
        maxAmmo.Clear();
        foreach (HeliWeapon w in Weapons())
        {
            int max;
            maxAmmo.TryGetValue(w.Type, out max);
            maxAmmo[w.Type] = max + w.MaxAmmo;
        }
        ammoEmpty = false;
        RefreshAmmo();
    }

    private int CurrentAmmo(WeaponInfo.eType type)
    {
        int ammo = 0;
        foreach (HeliWeapon w in Weapons())
        {
            if (w.Type == type)
                ammo += w.CurrentAmmo;
        }
        return ammo;
    }

    /// <summary>
    /// Writes the ammunition per type; the empty warning comes on when every type has run out and
    /// goes off when ammunition is back.
    /// </summary>
    private void RefreshAmmo()
    {
        if (maxAmmo.Count == 0)
        {
            ammoText.text = string.Empty;
            return;
        }
        var parts = new List<string>();
        bool empty = true;
        foreach (KeyValuePair<WeaponInfo.eType, int> pair in maxAmmo)
        {
            int current = CurrentAmmo(pair.Key);
            empty &= current == 0;
            parts.Add(pair.Key + " " + current + "/" + pair.Value);
        }
        ammoText.text = string.Join("  ", parts.ToArray());
        if (empty != ammoEmpty)
        {
            ammoEmpty = empty;
            ShowWeaponEmpty(empty);
        }
    }

    /// <summary>
    /// Reports the achievement for a mission won with every weapon empty.
    /// </summary>
    public void EmptyAmmoAchi()
    {
        RefreshAmmo();
        if (ammoEmpty && maxAmmo.Count > 0 && PluginManager.social != null)
            PluginManager.social.ReportAchievement(eAchievement.CompleteWithEmptyAmmo, 100f);
    }

    /// <summary>
    /// Pause button: stops time and opens the pause screen while the mission runs.
    /// </summary>
    public void OnPause()
    {
        if (CGame.gameManager.State == GameManager.eState.inprogress && !CGame.popupLayer.HasPauseGUI())
        {
            SoundManager.Instance.PlayGUITap();
            Time.timeScale = 0f;
            CGame.popupLayer.ShowPauseGUI();
        }
    }

    private void Update()
    {
        RefreshAmmo();
    }
}
