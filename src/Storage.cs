/*
 * Holds prefabs assigned in the inspector and finds helicopter, menu helicopter and weapon prefabs
 * by their Type. Callers reach it through Instance, which is set only when Awaken runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Storage : MonoBehaviour
{
	/** Static. **/
	public static Storage Instance;
	public GameObject go_controller_arrow;

	public List<Helicopter> p_helicopters;
	public List<HeliWeapon> p_weapons;
	public List<Sprite> p_sprites;
	public Dogtag p_dogtag;
	public Vietcong p_enemy_soldier;
	public Coin p_coin;

	public List<HelicopterMenu> p_helicopters_menu;

	public void Awaken ()
	{
		Instance = this;
	}

	/// <summary>
	/// Scans the list in order and returns the first prefab whose Type matches, or null if none
	/// does; with duplicates, the earliest wins.
	/// </summary>
	public Helicopter GetHelicopterPrefab (HelicopterInfo.eType type)
	{
		foreach (Helicopter helicopter in p_helicopters) {
			if (helicopter.Type == type) {
				return helicopter;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the same first-match scan over the menu prefabs.
	/// </summary>
	public HelicopterMenu GetHelicopterMenuPrefab(HelicopterInfo.eType type) {
		foreach (HelicopterMenu helicopter in p_helicopters_menu) {
			if (helicopter.Type == type) {
				return helicopter;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the same first-match scan over the weapon prefabs.
	/// </summary>
	public HeliWeapon GetWeaponPrefab (WeaponInfo.eType type)
	{
		foreach (HeliWeapon weapon in p_weapons) {
			if (weapon.Type == type) {
				return weapon;
			}
		}

		return null;
	}
}
