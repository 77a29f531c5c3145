/*
 * Shared base for weapon skills, parameterised by context, per-level modifier, holder and ability
 * types. Init records the context's maximum shooting range and then hands off to the subclass
 * hook. Init and every level change run the virtual UpdateVariables, which caches the current
 * level's damage, shooting time, crit, range and accuracy values in protected fields. The public
 * amplifier properties return those cached values, and subclasses can override them to add ability
 * effects. The two tooltip builders read the modifier table directly for the requested levels and
 * list only stats that differ from their neutral value.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class WeaponSkill<TWeaponContext, TWeaponModifier, TWeaponHolder, TAbility> 
    : BaseSkill<TWeaponContext, TWeaponModifier, TWeaponHolder, TAbility>, ICommonSkill, IWeaponSkill
        where TWeaponContext : WeaponSkillContext<TWeaponModifier>
        where TWeaponModifier : BaseWeaponSkillLevelModifier
        where TWeaponHolder : BaseSkillContextHolder<TWeaponContext, TWeaponModifier>
        where TAbility : BaseAbility<TWeaponModifier>, new()
    {
        #region TagStrings

        /// <summary>
        /// Tooltip labels used as localization keys; subclasses override them to change the
        /// wording, as MeleeSkill does.
        /// </summary>
        protected virtual string WeaponDamageString { get { return "DAMAGE "; } }
        protected virtual string RangeString { get { return "RANGE"; } }
        protected virtual string CritChanceString { get { return "CRIT CHANCE"; } }
        protected virtual string ShootingTimeString { get { return "SHOOT TIME SPEED"; } }
        protected virtual string AccuracyString { get { return "ACCURACY CAPS"; } }

        #endregion

        /// <summary>
        /// Cached from the current level's modifier by UpdateVariables; subclasses combine them
        /// with ability bonuses in their property overrides.
        /// </summary>
        protected float baseDamageCoefficient;
        protected float baseCriticalDamageChanceAmplifier;
        protected float baseRangeDistanceAmplifier;
        protected float baseShootingAccuracyAmplifier;
        protected float baseShootTimeModifier;

        /// <summary>
        /// The default getters return the cached level values unchanged; RevolverSkill, TntSkill
        /// and MeleeSkill override some of them.
        /// </summary>
        public virtual float RangeDistanceAmplifier { get { return baseRangeDistanceAmplifier; } }
        public virtual float CriticalDamageChanceAmplifier { get { return baseCriticalDamageChanceAmplifier; } }
        public virtual float ShootingAccuracyAmplifier { get { return baseShootingAccuracyAmplifier; } }
        public virtual float DamageCoefficient { get { return baseDamageCoefficient; } }
        public virtual float ShootTimeModifier { get { return baseShootTimeModifier; } }

        /// <summary>
        /// Taken from the context once at init and not changed by level ups.
        /// </summary>
        public float MaxAllowedShootingRange { get; protected set; }

        /// <summary>
        /// Sealed so that every weapon skill follows this order: maximum range first, then the
        /// level values, then the subclass hook, which can rely on both already being set.
        /// </summary>
        protected sealed override void InternalSkillInit(TWeaponContext context)
        {
            MaxAllowedShootingRange = context.maxAllowedShootingRange;
            UpdateVariables(SkillLevel);
            InternalWeaponSkillInit(context);
        }

        /// <summary>
        /// Cached stats are refreshed before the base handler runs, so the properties already
        /// reflect the new level by then.
        /// </summary>
        protected override void InternalOnLevelChanged(int value)
        {
            UpdateVariables(value);
            
            base.InternalOnLevelChanged(value);
        }

        /// <summary>
        /// Subclasses override this to update their ability and extra fields and then call it, so
        /// that the shared fields are refreshed as well.
        /// </summary>
        protected virtual void UpdateVariables(int skillLevel)
        {
            var modifier = Modifiers[skillLevel];
            
            baseDamageCoefficient = modifier.damageCoefficient;
            baseShootTimeModifier = modifier.shootingTimeModifier;        
            baseCriticalDamageChanceAmplifier = modifier.criticalDamageChance;
            baseRangeDistanceAmplifier = modifier.rangeIncreaseValue;
            baseShootingAccuracyAmplifier = modifier.accuracyAmplifier;
        }

        /// <summary>
        /// Called at the end of init, after the shared fields are set. The bow, melee, revolver,
        /// rifle, TNT and turret skills use it to run UpdateVariables again for the current level.
        /// </summary>
        protected abstract void InternalWeaponSkillInit(TWeaponContext context);

        public override List<ItemInfo> GetSkillInfo(int skillLevel)
        {
            var skillLvlModifier = Modifiers[skillLevel];
            var list = new List<ItemInfo>();

            // Multipliers with a neutral value of 1 show only their excess: a damageCoefficient of
            // 1.15 shows +0.15, formatted with "F1".
            if (skillLvlModifier.damageCoefficient > 1)
            {
                list.Add(new ItemInfo(WeaponDamageString.Localize(ELCategory.Person),
                ("+" + UIHelper.PercentToStringFormat(skillLvlModifier.damageCoefficient - 1, "F1", true)).SetColor(captionColor), 
                ItemInfo.Type.Basic));
            }
            // Additive bonuses are listed only above 0.000001, so a zero or near-zero value adds
            // no row.
            if (skillLvlModifier.rangeIncreaseValue > 0.000001f)
            {
                list.Add(new ItemInfo(RangeString.Localize(ELCategory.Person), 
                    ("+" + UIHelper.DistanceToString(skillLvlModifier.rangeIncreaseValue)).SetColor(captionColor), 
                    ItemInfo.Type.Basic));
            }
            if (skillLvlModifier.shootingTimeModifier > 1)
            {
                list.Add(new ItemInfo(ShootingTimeString.Localize(ELCategory.Person), 
                    ("+" + UIHelper.PercentToStringFormat(skillLvlModifier.shootingTimeModifier - 1, "F1", true)).SetColor(captionColor),
                    ItemInfo.Type.Basic));
            }
            // The raw accuracy amplifier is converted into a hit chance bonus before display, so
            // the row shows that bonus rather than the amplifier.
            if (skillLvlModifier.accuracyAmplifier > 0.000001f)
            {
                var skillBonus = MathHelper.GetHitChanceSkillBonus(skillLvlModifier.accuracyAmplifier);
                list.Add(new ItemInfo(AccuracyString.Localize(ELCategory.Person),
                    ("+" +  UIHelper.PercentToStringFormat(skillBonus, "F", true)).SetColor(captionColor),
                    ItemInfo.Type.Basic));
            }
            if (skillLvlModifier.criticalDamageChance > 0.000001f)
            {
                list.Add(new ItemInfo(CritChanceString.Localize(ELCategory.Person),
                    ("+" + UIHelper.PercentToStringFormat(skillLvlModifier.criticalDamageChance, "F1", true)).SetColor(captionColor), 
                    ItemInfo.Type.Basic));
            }

            return list;
        }

        /// <summary>
        /// Builds rows for moving from level lhs to level rhs. Each row's caption shows the rhs
        /// value and, when the values differ, a bracketed change coloured with skillPositive.
        /// </summary>
        public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
        {
            var list = new List<ItemInfo>();

            // Same guard as the trade skill: the list stays empty unless both levels are
            // non-negative and distinct, lhs is below MaxSkillLevel, and rhs is at most
            // MaxSkillLevel.
            if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
            {
                var lhsModifier = Modifiers[lhs];
                var rhsModifier = Modifiers[rhs];
                // A row is skipped whenever the rhs value sits at its neutral value, even if lhs
                // differs; for example, damage going from 1.1 to 1.0 produces no damage row.
                var bothSkillsLessChg = MathHelper.AreFloatsNotEqual(rhsModifier.damageCoefficient, 1);

                // damageCoefficient

                var damageCoefficientDif = rhsModifier.damageCoefficient - lhsModifier.damageCoefficient;
                var canAddForDmgChg = MathHelper.AreFloatsNotEqual(damageCoefficientDif, 0);
                // Inside this check, forceEquals keeps the row when both levels match, and the
                // bracketed change is then empty.
                if (bothSkillsLessChg)
                {
                    if (canAddForDmgChg || forceEquals)
                    {
                        // Only positive changes get an explicit +; for example, going from 1.1 to
                        // 1.25 shows +0.25 in total and (+0.15).
                        var sign = damageCoefficientDif > 0 ? "+" : string.Empty;
                        list.Add(new ItemInfo(
                            WeaponDamageString.Localize(ELCategory.Person),
                            ("+" + UIHelper.PercentToString(rhsModifier.damageCoefficient - 1, true)).SetColor(captionColor),
                            canAddForDmgChg
                                ? ("(" + sign + UIHelper.PercentToString(damageCoefficientDif, true) + ")").SetColor(skillPositive)
                                : string.Empty));
                    }
                }

                // rangeIncreaseValue

                var rangeIncreaseValueDif = rhsModifier.rangeIncreaseValue - lhsModifier.rangeIncreaseValue;
                // Range uses 0 as its neutral value and formats both the total and the change with
                // DistanceToString.
                var bothSkillsLessRange = MathHelper.AreFloatsNotEqual(rhsModifier.rangeIncreaseValue, 0);
                var canAddForRangeChg = MathHelper.AreFloatsNotEqual(rangeIncreaseValueDif, 0);
                if (bothSkillsLessRange)
                {
                    if (canAddForRangeChg || forceEquals)
                    {
                        var sign = rangeIncreaseValueDif > 0 ? "+" : string.Empty;
                        list.Add(new ItemInfo(
                            RangeString.Localize(ELCategory.Person),
                            ("+" + UIHelper.DistanceToString(rhsModifier.rangeIncreaseValue)).SetColor(captionColor),
                            canAddForRangeChg
                                ? ("(" + sign + UIHelper.DistanceToString(rangeIncreaseValueDif) + ")").SetColor(skillPositive)
                                : string.Empty));
                    }
                }

                // shootingTimeModifier

                var shootingTimeModifierDif = rhsModifier.shootingTimeModifier - lhsModifier.shootingTimeModifier;
                // Shooting time is handled like damage: 1 is neutral, and the total is shown as
                // rhs minus 1.
                var bothSkillsLessTime = MathHelper.AreFloatsNotEqual(rhsModifier.shootingTimeModifier, 1);
                var canAddForTimeChg = MathHelper.AreFloatsNotEqual(shootingTimeModifierDif, 0);
                if (bothSkillsLessTime)
                {
                    if (canAddForTimeChg || forceEquals)
                    {
                        var sign = shootingTimeModifierDif > 0 ? "+" : string.Empty;
                        list.Add(new ItemInfo(
                            ShootingTimeString.Localize(ELCategory.Person),
                            ("+" + UIHelper.PercentToStringFormat(rhsModifier.shootingTimeModifier - 1, "F1", true)).SetColor(captionColor),
                            canAddForTimeChg
                                ? ("(" + sign + UIHelper.PercentToStringFormat(shootingTimeModifierDif, "F1", true) + ")").SetColor(skillPositive)
                                : string.Empty));
                    }
                }

                // accuracyAmplifier

                var accuracyAmplifierDif = rhsModifier.accuracyAmplifier - lhsModifier.accuracyAmplifier;
                // Accuracy uses 0 as its neutral value.
                var bothSkillsLessAccur = MathHelper.AreFloatsNotEqual(rhsModifier.accuracyAmplifier, 0);
                var canAddForAccurChg = MathHelper.AreFloatsNotEqual(accuracyAmplifierDif, 0);
                if (bothSkillsLessAccur)
                {
                    if (canAddForAccurChg || forceEquals)
                    {
                        var sign = accuracyAmplifierDif > 0 ? "+" : string.Empty;
                        // The bracketed change is the hit chance bonus of the raw amplifier
                        // difference, while the total is the bonus of the rhs amplifier.
                        var skillBonus = MathHelper.GetHitChanceSkillBonus(accuracyAmplifierDif);
                        var rhsSkillBonus = MathHelper.GetHitChanceSkillBonus(rhsModifier.accuracyAmplifier);
                        list.Add(new ItemInfo(
                            AccuracyString.Localize(ELCategory.Person),
                            ("+" + UIHelper.PercentToStringFormat(rhsSkillBonus, "F", true)).SetColor(captionColor),
                            canAddForAccurChg
                                ? ("(" + sign + UIHelper.PercentToStringFormat(skillBonus, "F", true) + ")").SetColor(skillPositive)
                                : string.Empty));
                    }
                }

                // criticalDamageChance

                var criticalDamageChanceDif = rhsModifier.criticalDamageChance - lhsModifier.criticalDamageChance;
                // Crit chance is shown as the raw chance value, with 0 as its neutral value.
                var bothSkillsLessCrit = MathHelper.AreFloatsNotEqual(rhsModifier.criticalDamageChance, 0);
                var canAddForCritChg = MathHelper.AreFloatsNotEqual(criticalDamageChanceDif, 0);
                if (bothSkillsLessCrit)
                {
                    if (canAddForCritChg || forceEquals)
                    {
                        var sign = criticalDamageChanceDif > 0 ? "+" : string.Empty;
                        list.Add(new ItemInfo(
                            CritChanceString.Localize(ELCategory.Person),
                            ("+" + UIHelper.PercentToStringFormat(rhsModifier.criticalDamageChance, "F1", true)).SetColor(captionColor),
                            canAddForCritChg
                                ? ("(" + sign + UIHelper.PercentToStringFormat(criticalDamageChanceDif, "F1", true) + ")").SetColor(skillPositive)
                                : string.Empty));
                    }
                }
            }

            return list;
        }
    }
