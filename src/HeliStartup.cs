/*
 * Keeps exactly one helicopter model and at most one weapon model active, chosen by index. Awake
 * loads both indices from PlayerPrefs and applies them. LateUpdate reapplies whenever the public
 * fields change, comparing them with the last applied values. GetHelicopter returns the Helicopter
 * component of the model at heliIndex.
 */
using UnityEngine;

public class HeliStartup : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake; with several instances the last one to wake wins.
    /// </summary>
    public static HeliStartup Instance;
    public int heliIndex;
    public int heliWeapon;
    public GameObject[] heliModels;
    public GameObject[] weaponModels;
    int lastHWnum;
    int lastHInum;

    void Awake()
    {
        Instance = this;
        if (PlayerPrefs.HasKey("HeliIndex"))
        {
            heliIndex = PlayerPrefs.GetInt("HeliIndex");
        }
        else
        {
            heliIndex = 0;
        }

        if (PlayerPrefs.HasKey("HeliWeapon"))
        {
            heliWeapon = PlayerPrefs.GetInt("HeliWeapon");
        }
        else
        {
            // -1 matches no index, so with nothing saved every weapon model is deactivated.
            heliWeapon = -1;
        }

        for (int i = 0; i < weaponModels.Length; i++)
        {
            if (i == heliWeapon)
            {
                weaponModels[i].SetActive(true);
            }
            else
            {
                weaponModels[i].SetActive(false);
            }
        }

        for (int i = 0; i < heliModels.Length; i++)
        {
            if (i == heliIndex)
            {
                heliModels[i].SetActive(true);
            }
            else
            {
                heliModels[i].SetActive(false);
            }
        }

        // Recording the applied values stops LateUpdate from rerunning the loops every frame.
        lastHWnum = heliWeapon;
        lastHInum = heliIndex;
    }

    void LateUpdate()
    {
        if (heliWeapon != lastHWnum)
        {
            for (int i = 0; i < weaponModels.Length; i++)
            {
                if (i == heliWeapon)
                {
                    weaponModels[i].SetActive(true);
                }
                else
                {
                    weaponModels[i].SetActive(false);
                }
            }
            lastHWnum = heliWeapon;
        }

        if (heliIndex != lastHInum)
        {
            for (int i = 0; i < heliModels.Length; i++)
            {
                if (i == heliIndex)
                {
                    heliModels[i].SetActive(true);
                }
                else
                {
                    heliModels[i].SetActive(false);
                }
            }
            lastHInum = heliIndex;
        }
    }

    /// <summary>
    /// heliIndex must lie within heliModels; a model without a Helicopter component yields null.
    /// </summary>
    public Helicopter GetHelicopter()
    {
        return heliModels[heliIndex].GetComponent<Helicopter>();
    }
}
