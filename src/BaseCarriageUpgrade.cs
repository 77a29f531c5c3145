using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared level logic of the carriage upgrades. Modifiers holds one row per level, so levels run
/// from 0 (not upgraded) to MaxLevel - 1; the values of the current row are applied by
/// UpdateValues.
/// </summary>
public abstract class BaseCarriageUpgrade<TContext, TModifier> : ICarriageUpgrade
	where TContext : BaseCarriageUpgradeContext<TModifier>
	where TModifier : BaseCarriageUpgradeModifierContext
{
	protected readonly Carriage carriage;

	private TContext _context;

	protected BaseCarriageUpgrade(Carriage referenceCarriage)
	{
		carriage = referenceCarriage;
	}

	public List<TModifier> Modifiers { get; private set; }

	public Action<ECarriageUpgrade, int> OnUpgrade { get; set; }

	public string Name { get { return _context.name; } }

	public string Description { get { return _context.description; } }

	public Sprite Icon { get { return _context.icon; } }

	public int MaxLevel { get { return Modifiers.Count; } }

	public int CurrentLevel { get; private set; }

	/// <summary>
	/// An upgrade counts once at least one level has been bought.
	/// </summary>
	public bool IsEnabled { get { return CurrentLevel > 0; } }

	/// <summary>
	/// Price of the next level; 0 at the last level.
	/// </summary>
	public float Cost { get { return CurrentLevel + 1 < MaxLevel ? Modifiers[CurrentLevel + 1].upgradeCost : 0f; } }

	/// <summary>
	/// What the bought levels cost together.
	/// </summary>
	public float BasePrice
	{
		get
		{
			float price = 0f;
			for (int i = 1; i <= CurrentLevel && i < MaxLevel; i++)
			{
				price += Modifiers[i].upgradeCost;
			}
			return price * BasePriceModifier;
		}
	}

	public float BasePriceModifier { get { return 1f; } }

	public EDiscountMask DiscountMask { get { return EDiscountMask.TraderSkill; } }

	public abstract UpgradeInfo GetUpgradeInfoForLevel(int level);

	public abstract ECarriageUpgrade UpgradeType { get; }

	/// <summary>
	/// Takes the level rows from the context and applies level 0.
	/// </summary>
	public void InitWithContext(TContext context)
	{
		_context = context;
		Modifiers = context.modifiers;
		CurrentLevel = 0;
		InitWithContextInternal(context);
		if (Modifiers.Count > 0)
		{
			UpdateValues();
		}
	}

	public void SetLevel(int level)
	{
		CurrentLevel = level;
		UpdateValues();
		if (OnUpgrade != null)
		{
			OnUpgrade(UpgradeType, level);
		}
	}

	protected abstract void InitWithContextInternal(TContext context);

	protected abstract void UpdateValues();
}
