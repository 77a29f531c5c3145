using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Designer-set data of one carriage upgrade: its caption, description and icon, and one modifier
/// row per level, row 0 being the carriage before any upgrade.
/// </summary>
[Serializable]
public class BaseCarriageUpgradeContext<TModifier> where TModifier : BaseCarriageUpgradeModifierContext
{
	public string name;
	[Multiline]
	public string description;
	public Sprite icon;

	public List<TModifier> modifiers = new List<TModifier>();
}
