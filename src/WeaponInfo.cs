/*
 * Serializable data for one weapon type, fetched by HeliWeapon through GameSettings for its base
 * ammo. Obsolete static lookups return the first weapon matching a type or unlock level.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class WeaponInfo
{
	/// <summary>
	/// HeliWeapon uses these values as keys into the helicopter's per-type ammo counts and to
	/// choose shot sounds.
	/// </summary>
	public enum eType
	{
		None,
		M60, 
		Rocket,				// ARAW02
		Minigun,			// M134
		Enemy_Shot,
		Enemy_Rocket,
		TOW,
		M60DoorMounted,
		MinigunDoorMounted,
		MinimiDoorMounted,
		GrenadeLauncherNose, // =40mm-es
		Gunpod,				// M60 gunpod
		GunpodGatling,		// Minigun gunpod
		GrenadeLauncherDoorMounted,		// GrenadesDualPurpose
	}

	public eType Type;
	public string _name;
	public float 	GUI_Damage;
	/// <summary>
	/// Base magazine size; HeliWeapon.LoadWeapon multiplies it by the helicopter's ExtraAmmo.
	/// </summary>
	public int 	Ammo;
	public float 	GUI_FireRate;
	public int 	UnlockLevel;
	public int UnlockPrice;
	public int EquipPrice;

	[Space(4)]
	
	public int Price;

	/// <summary>
	/// Price defaults to 0; the name is exposed read-only through Name.
	/// </summary>
	public WeaponInfo(eType type, string name, float firerate, float damage, float aoe, float accuracy, int unlocklevel, int price = 0)
	{
		Type 					= type;
		_name 					= name;
		GUI_Damage				= damage;
		GUI_FireRate 				= accuracy;
		UnlockLevel			= unlocklevel;
		
		Price = price;
	}
	
	public string Name
	{
		get 
		{
			return _name;
		}
	}


	/// <summary>
	/// Nothing here assigns this list; the obsolete lookups read GameSettings' list in its place.
	/// </summary>
	static List<WeaponInfo> _weaponInfos = null;
	
	[System.Obsolete("GameSettings.Weapons-t használjuk helyette.")]
	public static List<WeaponInfo> WeaponInfos
	{
		get { return _weaponInfos ?? GameSettings.Weapons; }
	}
	
	[System.Obsolete("Gamesettings.GetWeaponInfoByUnlockLevel-t használjuk helyette.")]
	public static WeaponInfo GetWeaponInfoByUnlockLevel(int level)
	{
		// First match wins; null when no weapon has this unlock level.
		foreach (WeaponInfo info in WeaponInfos)
		{
			if (info.UnlockLevel == level)
				return info;
		}	
		return null;
	}

	[System.Obsolete("Gamesettings.GetWeaponInfo-t használjuk helyette.")]
	public static WeaponInfo GetWeaponInfo(eType type)
	{
		// Same scan keyed by type, returning null when nothing matches.
		foreach (WeaponInfo info in WeaponInfos)
		{
			if (info.Type == type)
				return info;
		}	
		return null;
	}

}
