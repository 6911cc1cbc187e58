/*
 * Serializable record of one helicopter's type, purpose, slot count, handling, health, unlock
 * level and price. Obsolete static lookups scan the shared helicopter list for the first entry
 * matching a type or unlock level.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HelicopterInfo
{
	public enum eType
	{
		None,
		Sokol,
		Ninja,
		Cobra,
		NH90,
		WZ10,
		Stallion,
		Apache,
		Halo,
		Hind,
		Moonpod,
		Platform,
		Ufo,
		BlockHawk,
		Hog,
		WarmWind,

		/// <summary>
		/// Placed after the last real type, so its value, 16, equals the number of members before
		/// it, None included.
		/// </summary>
		HelicopterCount
	}

	public enum ePurpose
	{
		Cargo,
		Attack,
		Multi,
		Attack2
	}

	public eType	Type;
	public ePurpose Purpose;
	public string	Name;
	public int		Slots;					// Number of available slots
	public float 	Handling;
	public float	Health;
	public int		UnlockLevel;

	[Space(4)]

	public int		Price;

	/// <summary>
	/// Purpose is not set here, so it keeps the enum default Cargo unless assigned afterwards;
	/// price defaults to 0.
	/// </summary>
	public HelicopterInfo (eType type, string name, int slots, float handling, float health, int unlocklevel, int price = 0)
	{
		Type	  	= type;
		Name	  	= name;
		Slots	  	= slots;				// Number of available slots
		Handling  	= handling;
		Health	  	= health;
		UnlockLevel	= unlocklevel;

		Price = price;
	}

	static List<HelicopterInfo> _helicopterInfos = null;

	/// <summary>
	/// Nothing here assigns _helicopterInfos, so these lookups read GameSettings' list.
	/// </summary>
	[System.Obsolete("GameSettings.Helicopters-t használjuk helyette.")]
	public static List<HelicopterInfo> HelicopterInfos
	{
		get { return _helicopterInfos ?? GameSettings.Helicopters; }
	}

	[System.Obsolete("Gamesettings.GetHelicopterInfoByUnlockLevel használjuk helyette.")]
	public static HelicopterInfo GetHelicopterInfoByUnlockLevel(int level)
	{
		// Returns the first helicopter with this unlock level, or null when none has it.
		foreach (HelicopterInfo info in HelicopterInfos)
		{
			if (info.UnlockLevel == level)
				return info;
		}	
		return null;
	}

	[System.Obsolete("Gamesettings.GetHelicopterInfo használjuk helyette.")]
	public static HelicopterInfo GetHelicopterInfo(eType type)
	{
		// First match by type wins; null when the list has none.
		foreach (HelicopterInfo info in HelicopterInfos)
		{
			if (info.Type == type)
				return info;
		}	
		return null;
	}
	
}
