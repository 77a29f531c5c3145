/*
 * Melee weapon that turns base stats and owner skills into a projectile init context, fires a
 * projectile from it, and builds the stat rows shown in item tooltips and comparisons.
 * GetProjectileInitContext is the single source of damage and crit chance. Shots layer booster and
 * one-shot ability changes on top of it, and the info and compare methods read it to show totals
 * and differences. The info rows always come in the order damage, hit time, critical chance, after
 * a caption row.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MeleeWeapon : Weapon
{
	/// <summary>
	/// Localization keys from the Tooltip category, used as captions for the three stat rows.
	/// </summary>
	protected const string WeaponDamageTooltipString = "Melee Weapon damage";

	protected const string ShotTimeTooltipString = "Weapon shooting time";

	protected const string CriticalChanceTooltipString = "Weapon critical hit chance";

	public override EItemType Type
	{
		get
		{
			return EItemType.MeleeWeapon;
		}
	}

	/// <summary>
	/// Returns the unscaled base distance with no skill adjustment.
	/// </summary>
	public override float MaxDistance
	{
		get
		{
			return base.BaseMaxDistance;
		}
	}

	protected MeleeWeapon()
	{
		base.PrepareState = BaseState.Factory.PrepareMelee;
		ReloadState = BaseState.Factory.Reload;
	}

	protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
	{
		// A null provider yields a null skill, so callers must null-check before using the result.
		return (provider != null) ? provider.MeleeSkill : null;
	}

	public override ProjectileInitContext GetProjectileInitContext()
	{
		// Without a skills provider the context keeps base damage, base crit chance and accuracy
		// 1.
		ProjectileInitContext projectileInitContext = new ProjectileInitContext(ProjectileContext);
		projectileInitContext.Damage = base.BaseDamage;
		projectileInitContext.MaxDistance = base.BaseMaxDistance;
		projectileInitContext.Accuracy = 1f;
		projectileInitContext.ParentId = base.ParentId;
		projectileInitContext.CriticalDamageChance = base.BaseProjectileCriticalChance;
		if (base.SkillsProvider != null)
		{
			IWeaponSkill weaponSkill = GetWeaponSkill(base.SkillsProvider);
			// The bonuses add rather than multiply: a skill of 1.2 and strength of 1.1 give 1.3,
			// so base 50 becomes 65 before the flat perk amplifier is added.
			float damageCoefficient = weaponSkill.DamageCoefficient + base.SkillsProvider.MeleeWeaponStrengthDamageCoef - 1f;
			projectileInitContext.Damage = base.BaseDamage * damageCoefficient + base.SkillsProvider.MeleeWeaponPerksModifiers.weaponDamageAmplifier;
			// Every crit bonus is summed and clamped to 0..1.
			projectileInitContext.CriticalDamageChance = Mathf.Clamp01(base.BaseProjectileCriticalChance + weaponSkill.CriticalDamageChanceAmplifier + base.SkillsProvider.IntellectCriticalChanceAmplifier + base.SkillsProvider.MeleeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier);
		}
		return projectileInitContext;
	}

	public override void InternalShot(Vector3 position, Vector3 direction, out Damage.ProjectileBlocks.BlockProjectile projectile, int attackMask = 0, WeaponBooster booster = null, bool abilityShot = false)
	{
		PrimaryState = BaseState.Factory.Idle;
		PrimaryState = ShotState;
		ProjectileInitContext projectileInitContext = GetProjectileInitContext();
		// The booster is applied after skills. The crit chance is multiplied without clamping
		// again, so a booster above 1 can push it past 1.
		if (booster != null)
		{
			projectileInitContext.Damage *= booster.damageBooster;
			projectileInitContext.MaxDistance *= booster.distanceBooster;
			projectileInitContext.CriticalDamageChance *= booster.criticalDamageBooster;
		}
		projectileInitContext.AttackMask = attackMask;
		projectileInitContext.Position = position;
		projectileInitContext.Direction = direction;
		// Ability modifiers run last, so they act on the boosted context and can replace its
		// effect.
		if (abilityShot)
		{
			ApplyAbilityOneShotModifiers(projectileInitContext);
		}
		projectile = PrepareAndInsertProjectile(projectileInitContext, direction);
		// OnShoot fires only after the projectile has been inserted.
		if (base.OnShoot != null)
		{
			base.OnShoot(position, direction);
		}
	}

	protected override void ApplyAbilityOneShotModifiers(ProjectileInitContext context)
	{
		IWeaponSkill weaponSkill = GetWeaponSkill(base.SkillsProvider);
		// Applies only when the ability can be used, and UseAbility then spends it. The effect is
		// replaced by a local stun that always spawns, with the stun time as its variable.
		if (weaponSkill != null && weaponSkill.Ability.CanUseAbility)
		{
			context.Damage += base.SkillsProvider.MeleeSkill.SkillAbility.AbilityDamageAmplifier;
			context.EffectContext = new Damage.ProjectileBlocks.EffectContext
			{
				effectType = Damage.ProjectileBlocks.EEffectType.LocalStunEffect,
				effectSpawnChance = 1f,
				effectVariable = base.SkillsProvider.MeleeSkill.SkillAbility.AbilityStunEffectTime,
				viewUri = new string[1] { "Database/System/Projectiles/Effects/View/LocalStunEffect" }
			};
			weaponSkill.Ability.UseAbility();
		}
	}

	/// <summary>
	/// The total is always filled in. The base value, difference and source breakdown appear only
	/// when drawBase is true, which requires a non-null SkillsProvider because the breakdown reads
	/// it directly.
	/// </summary>
	protected virtual void CollectDamageInfo(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
	{
		AdvancedWeaponData advancedWeaponData = new AdvancedWeaponData();
		advancedWeaponData.totalValue = initContext.Damage.ToString("##0.##");
		if (drawBase)
		{
			advancedWeaponData.baseValue = base.BaseDamage.ToString("##0.##").SetColor(Weapon.baseColor);
			// The difference covers every modifier at once. Base 50 and total 65 show "+15".
			float damageDifference = initContext.Damage - base.BaseDamage;
			if (MathHelper.IsFloatNotNull(damageDifference))
			{
				string sign = string.Empty;
				if (damageDifference > 0f)
				{
					sign = "+";
				}
				advancedWeaponData.skillValue = (sign + damageDifference.ToString("##0.##")).SetColor((damageDifference > 0f) ? Weapon.skillPositive : Weapon.skillNegative);
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				if (base.SkillsProvider.MeleeWeaponPerksModifiers.weaponDamageAmplifier > 0f)
				{
					stringBuilder.AppendLine("FROM PERK".Localize() + ": " + ("+" + base.SkillsProvider.MeleeWeaponPerksModifiers.weaponDamageAmplifier).SetColor(Weapon.skillPositive));
				}
				MeleeSkill meleeSkill = ((base.SkillsProvider != null) ? base.SkillsProvider.MeleeSkill : null);
				if (meleeSkill != null)
				{
					if (MathHelper.AreFloatsNotEqual(meleeSkill.DamageCoefficient, 1f))
					{
						// Shows coefficient × base − base, so 1.2 and 50 give "+10"; the sign is
						// always "+".
						stringBuilder.AppendLine("FROM SKILL".Localize() + ": " + ("+" + (meleeSkill.DamageCoefficient * base.BaseDamage - base.BaseDamage).ToString("##0.##")).SetColor(Weapon.skillPositive));
					}
					if (MathHelper.AreFloatsNotEqual(base.SkillsProvider.MeleeWeaponStrengthDamageCoef, 1f))
					{
						string strengthSign = string.Empty;
						if (base.SkillsProvider.MeleeWeaponStrengthDamageCoef > 1f)
						{
							strengthSign = "+";
						}
						// Strength can lower damage, so its sign and colour follow whether the
						// coefficient is above 1.
						stringBuilder.AppendLine("FROM STRENGTH".Localize() + ": " + (strengthSign + (base.SkillsProvider.MeleeWeaponStrengthDamageCoef * base.BaseDamage - base.BaseDamage).ToString("##0.##")).SetColor((base.SkillsProvider.MeleeWeaponStrengthDamageCoef > 1f) ? Weapon.skillPositive : Weapon.skillNegative));
					}
				}
				// Strips the trailing line break left by the last AppendLine.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Remove(stringBuilder.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
				}
				advancedWeaponData.tooltipText = stringBuilder.ToString();
			}
		}
		advancedWeaponData.captionTooltip = WeaponDamageTooltipString.Localize(ELCategory.Tooltip);
		itemInfo.Add(new ItemInfo("DAMAGE".Localize(), advancedWeaponData));
	}

	protected virtual void CollectSpeedInfo(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
	{
		AdvancedWeaponData advancedWeaponData = new AdvancedWeaponData();
		float shootTimeModifier = 1f;
		IWeaponSkill weaponSkill = GetWeaponSkill(base.SkillsProvider);
		if (weaponSkill != null)
		{
			shootTimeModifier = weaponSkill.ShootTimeModifier;
		}
		float baseShotTime = base.BaseShotTime;
		// Time is divided by the modifier: 2 s with a modifier of 1.25 gives 1.6 s, shown as a
		// difference of −0.4 s.
		float shotTime = baseShotTime / shootTimeModifier;
		advancedWeaponData.totalValue = UIHelper.TimeToStringAdv(shotTime, true);
		if (drawBase)
		{
			advancedWeaponData.baseValue = UIHelper.TimeToStringAdv(baseShotTime, true).SetColor(Weapon.baseColor);
			if (MathHelper.AreFloatsNotEqual(shootTimeModifier, 1f))
			{
				float shotTimeDifference = shotTime - baseShotTime;
				// The difference is always coloured as a gain, whatever its sign.
				advancedWeaponData.skillValue = UIHelper.TimeToStringAdv(shotTimeDifference, true).SetColor(Weapon.skillPositive);
				advancedWeaponData.tooltipText = "FROM SKILL".Localize() + ": " + UIHelper.TimeToStringAdv(shotTimeDifference, true).SetColor(Weapon.skillPositive);
			}
		}
		advancedWeaponData.captionTooltip = ShotTimeTooltipString.Localize(ELCategory.Tooltip);
		itemInfo.Add(new ItemInfo("HIT TIME".Localize(), advancedWeaponData));
	}

	protected virtual void CollectCriticalChanceInfo(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
	{
		AdvancedWeaponData advancedWeaponData = new AdvancedWeaponData();
		advancedWeaponData.totalValue = UIHelper.PercentToStringFormat(initContext.CriticalDamageChance, "##0.##");
		if (drawBase)
		{
			advancedWeaponData.baseValue = UIHelper.PercentToStringFormat(base.BaseProjectileCriticalChance, "##0.##").SetColor(Weapon.baseColor);
			// Breaks down only when the total crit chance differs from the weapon's base.
			float chanceDifference = initContext.CriticalDamageChance - base.BaseProjectileCriticalChance;
			if (MathHelper.AreFloatsNotEqual(chanceDifference, 0f))
			{
				string sign = string.Empty;
				if (chanceDifference > 0f)
				{
					sign = "+";
				}
				advancedWeaponData.skillValue = (sign + UIHelper.PercentToStringFormat(chanceDifference, "##0.##")).SetColor((chanceDifference > 0f) ? Weapon.skillPositive : Weapon.skillNegative);
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				if (MathHelper.AreFloatsNotEqual(base.SkillsProvider.MeleeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier, 0f))
				{
					stringBuilder.AppendLine("FROM PERK".Localize() + ": " + ("+" + UIHelper.PercentToStringFormat(base.SkillsProvider.MeleeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier, "##0.##")).SetColor(Weapon.skillPositive));
				}
				if (MathHelper.AreFloatsNotEqual(base.SkillsProvider.IntellectCriticalChanceAmplifier, 0f))
				{
					string intellectSign = string.Empty;
					if (base.SkillsProvider.IntellectCriticalChanceAmplifier > 0f)
					{
						intellectSign = "+";
					}
					stringBuilder.AppendLine("FROM INTELLECT".Localize() + ": " + (intellectSign + UIHelper.PercentToStringFormat(base.SkillsProvider.IntellectCriticalChanceAmplifier, "##0.##")).SetColor((base.SkillsProvider.IntellectCriticalChanceAmplifier > 0f) ? Weapon.skillPositive : Weapon.skillNegative));
				}
				IWeaponSkill weaponSkill = GetWeaponSkill(base.SkillsProvider);
				// The skill's crit bonus is listed only when it is positive.
				if (weaponSkill.CriticalDamageChanceAmplifier > 0f)
				{
					stringBuilder.AppendLine("FROM SKILL".Localize() + ": " + ("+" + UIHelper.PercentToStringFormat(weaponSkill.CriticalDamageChanceAmplifier, "##0.##")).SetColor(Weapon.skillPositive));
				}
				if (stringBuilder.Length > 0)
				{
					// Removes the newline left by the last AppendLine.
					stringBuilder.Remove(stringBuilder.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
				}
				advancedWeaponData.tooltipText = stringBuilder.ToString();
			}
		}
		advancedWeaponData.captionTooltip = CriticalChanceTooltipString.Localize(ELCategory.Tooltip);
		itemInfo.Add(new ItemInfo("CRITICAL CHANCE".Localize(), advancedWeaponData));
	}

	protected override List<ItemInfo> GetItemInfoInternal()
	{
		// The caption row comes first: TOTAL always, with BASE and OWNER added when skills are
		// present.
		List<ItemInfo> itemInfo = new List<ItemInfo>();
		ProjectileInitContext initContext = GetProjectileInitContext();
		bool drawBase = base.SkillsProvider != null;
		AdvancedWeaponData data = new AdvancedWeaponData();
		data.totalValue = "TOTAL".Localize().SetColor(Weapon.captionColor);
		if (drawBase)
		{
			data.baseValue = "BASE".Localize().SetColor(Weapon.captionColor);
			data.skillValue = "OWNER".Localize().SetColor(Weapon.captionColor);
		}
		itemInfo.Add(new ItemInfo(string.Empty, data));
		CollectDamageInfo(initContext, ref itemInfo, drawBase);
		CollectSpeedInfo(initContext, ref itemInfo, drawBase);
		CollectCriticalChanceInfo(initContext, ref itemInfo, drawBase);
		return itemInfo;
	}

	public override List<ItemInfo> Compare(Weapon comparedWeapon)
	{
		List<ItemInfo> itemInfo = new List<ItemInfo>();
		// Only melee weapons can be compared. For anything else the list comes back empty.
		if (comparedWeapon != null && comparedWeapon.IsMeleeWeapon())
		{
			AdvancedWeaponData advancedWeaponData = new AdvancedWeaponData();
			advancedWeaponData.totalValue = "CURR".Localize().SetColor(Weapon.captionColor);
			advancedWeaponData.skillValue = "DIFF".Localize().SetColor(Weapon.captionColor);
			itemInfo.Add(new ItemInfo(string.Empty, advancedWeaponData));
			IWeaponSkillProvider ownSkillsProvider = base.SkillsProvider;
			IWeaponSkillProvider comparedSkillsProvider = comparedWeapon.SkillsProvider;
			// Gives this weapon the compared weapon's owner for now, so both contexts are built
			// from the same owner stats. Both providers are put back at the end.
			base.SkillsProvider = comparedWeapon.SkillsProvider;
			ProjectileInitContext projectileInitContext = GetProjectileInitContext();
			ProjectileInitContext comparedInitContext = comparedWeapon.GetProjectileInitContext();
			AdvancedWeaponData damageData = new AdvancedWeaponData();
			damageData.totalValue = projectileInitContext.Damage.ToString("##0.##");
			// Positive means this weapon deals more damage, shown with "+" in the gain colour.
			float damageDifference = projectileInitContext.Damage - comparedInitContext.Damage;
			if (MathHelper.IsFloatNotNull(damageDifference))
			{
				string damageSign = string.Empty;
				if (damageDifference > 0f)
				{
					damageSign = "+";
				}
				damageData.skillValue = (damageSign + damageDifference.ToString("##0.##")).SetColor((damageDifference > 0f) ? Weapon.skillPositive : Weapon.skillNegative);
			}
			damageData.captionTooltip = WeaponDamageTooltipString.Localize(ELCategory.Tooltip);
			itemInfo.Add(new ItemInfo("DAMAGE".Localize(), damageData));
			AdvancedWeaponData hitTimeData = new AdvancedWeaponData();
			IWeaponSkill weaponSkill = WeaponSkill;
			IWeaponSkill comparedWeaponSkill = comparedWeapon.WeaponSkill;
			float shotTime = base.BaseShotTime / weaponSkill.ShootTimeModifier;
			hitTimeData.totalValue = UIHelper.TimeToStringAdv(shotTime, true);
			float comparedShotTime = comparedWeapon.BaseShotTime / comparedWeaponSkill.ShootTimeModifier;
			float shotTimeDifference = shotTime - comparedShotTime;
			if (MathHelper.IsFloatNotNull(shotTimeDifference))
			{
				string shotTimeSign = string.Empty;
				if (shotTimeDifference > 0f)
				{
					shotTimeSign = "+";
				}
				// A shorter hit time is better, so a negative difference gets the gain colour.
				hitTimeData.skillValue = (shotTimeSign + UIHelper.TimeToStringAdv(shotTimeDifference, true)).SetColor((shotTimeDifference < 0f) ? Weapon.skillPositive : Weapon.skillNegative);
			}
			hitTimeData.captionTooltip = ShotTimeTooltipString.Localize(ELCategory.Tooltip);
			itemInfo.Add(new ItemInfo("HIT TIME".Localize(), hitTimeData));
			AdvancedWeaponData criticalChanceData = new AdvancedWeaponData();
			criticalChanceData.totalValue = UIHelper.PercentToStringFormat(projectileInitContext.CriticalDamageChance, "##0.##");
			// Same sign and colour rules as damage: a higher crit chance here is a gain.
			float criticalChanceDifference = projectileInitContext.CriticalDamageChance - comparedInitContext.CriticalDamageChance;
			if (MathHelper.IsFloatNotNull(criticalChanceDifference))
			{
				string criticalChanceSign = string.Empty;
				if (criticalChanceDifference > 0f)
				{
					criticalChanceSign = "+";
				}
				criticalChanceData.skillValue = (criticalChanceSign + UIHelper.PercentToStringFormat(criticalChanceDifference, "##0.##")).SetColor((criticalChanceDifference > 0f) ? Weapon.skillPositive : Weapon.skillNegative);
			}
			criticalChanceData.captionTooltip = CriticalChanceTooltipString.Localize(ELCategory.Tooltip);
			itemInfo.Add(new ItemInfo("CRITICAL CHANCE".Localize(), criticalChanceData));
			// Restores the owners that were swapped above, before the list is returned.
			base.SkillsProvider = ownSkillsProvider;
			comparedWeapon.SkillsProvider = comparedSkillsProvider;
		}
		return itemInfo;
	}
}
