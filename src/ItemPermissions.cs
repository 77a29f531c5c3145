/*
 * Per-item rules for game use, factions and store listing. The copy constructor builds a new
 * GameUsage from the source rather than sharing it, and Allowed and AllowedAtGamelevel both defer
 * to that GameUsage.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class ItemPermissions {
	/// <summary>
	/// Casting -1 sets every bit, so every EArmyFlags value is included.
	/// </summary>
	public const EArmyFlags AllFactions = (EArmyFlags)(-1);

	public ItemPermissions() {
		gameUsage = new GameUsage();
		allowedFactions = AllFactions; //all factions
		allowedInStore = true;
	}

	public ItemPermissions(ItemPermissions other)
	{
		gameUsage = new GameUsage(other.gameUsage);
		allowedFactions = other.allowedFactions;
		allowedInStore = other.allowedInStore;
	}

    [JsonIgnore]
	public bool Allowed { get { return gameUsage.IsOk; } }

	public bool AllowedAtGamelevel(int gameLevel) {
		return gameUsage.CanBeUsedAtGamelevel(gameLevel);
	}

	public GameUsage gameUsage;

    [EnumFlag] public EArmyFlags allowedFactions = AllFactions; //all factions
	public bool allowedInStore = true;
}
