/*
 * Intellect-group trade skill built directly on BaseSkill rather than on the weapon skill base.
 * Init captures two reference values: the context's default minimum trade modifier and the global
 * economy amortization penalty. Then, as on every level change, it copies the level modifier's
 * trade, amortization and loot values into public properties and refreshes the trade ability. Both
 * tooltip builders measure bonuses against those captured references, so they depend on init
 * having run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradeSkill : BaseSkill<TradeSkillContext, TradeSkillLevelModifier, TradeSkillContextHolder, TradeAbility>
{
    private const string TradeString = "TRADE SKILL SELL PRICE MODIFIER";
    private const string AmortizationString = "AMORTIZATION PENALTY";
    private const string LootString = "LOOT AMOUNT MULTIPLIER";

    /// <summary>
    /// Current-level values, set only in UpdateVariables from the level's modifier.
    /// </summary>
    public float TradeSkillCoefficient { get; private set; }
    public float AmortizationPenalty { get; private set; }
    public float LootAmountCoefficient { get; private set; }
    
    public override string StorageUri { get { return "TradeSkill"; } }
    public override ESkillGroup SkillGroup { get { return ESkillGroup.Intellect; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Trade; } }

    /// <summary>
    /// Reference points captured at init: tooltips show the trade coefficient above
    /// _baseTradeModifier and the amortization penalty below _baseAmortization.
    /// </summary>
    private float _baseTradeModifier;
    private float _baseAmortization;

    protected override void InternalSkillInit(TradeSkillContext context)
    {
        _baseTradeModifier = context.defaultCharacterMinTradeSkillModifier;
        // This value comes from the shared economy settings, not from this skill's context, so
        // every level is compared against the same global penalty.
        _baseAmortization = SpecialModifiersEconomy.Context.amortizationPenalty;
        UpdateVariables(SkillLevel);
    }

    protected override void InternalOnLevelChanged(int value)
    {
        // The properties are refreshed before the base handler runs, so they already hold the new
        // level's values when it executes.
        UpdateVariables(value);
        base.InternalOnLevelChanged(value);
    }
    
    private void UpdateVariables(int skillLevel)
    {
        var modifier = Modifiers[skillLevel];
        
        SkillAbility.UpdateAbility(modifier);
        TradeSkillCoefficient = modifier.tradeSkillCoefficient;
        AmortizationPenalty = modifier.amortizationPenalty;
        LootAmountCoefficient = modifier.lootAmountCoefficient;
    }

    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var skillLvlModifier = Modifiers[skillLevel];
        var list = new List<ItemInfo>();

        // The trade row is always added and shows the gain over the reference; for example, a
        // coefficient of 0.85 against a reference of 0.7 shows a 0.15 increase.
        list.Add(new ItemInfo(TradeString.Localize(ELCategory.Tooltip),  ("+" + UIHelper.PercentToStringAdv(skillLvlModifier.tradeSkillCoefficient - _baseTradeModifier, true)).SetColor(captionColor), ItemInfo.Type.Basic));
        
        // A lower penalty counts as the bonus, so this row appears only below the reference and
        // shows the drop; for example, a reference of 0.2 and a penalty of 0.15 give 0.05.
        if (skillLvlModifier.amortizationPenalty < _baseAmortization)
        {
            list.Add(new ItemInfo(AmortizationString.Localize(ELCategory.Tooltip),  ("+" + UIHelper.PercentToStringAdv(_baseAmortization - skillLvlModifier.amortizationPenalty, true)).SetColor(captionColor), ItemInfo.Type.Basic));
        }
        
        // A loot coefficient of 1 means no bonus, so 1.25 would show 0.25.
        if (skillLvlModifier.lootAmountCoefficient > 1)
        {
            list.Add(new ItemInfo(LootString.Localize(ELCategory.Tooltip),  ("+" + UIHelper.PercentToStringAdv(skillLvlModifier.lootAmountCoefficient - 1, true)).SetColor(captionColor), ItemInfo.Type.Basic));
        }
        
        return list;
    }

    public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
    {
        var list = new List<ItemInfo>();

        // Returns an empty list unless both levels are non-negative and distinct, lhs is below
        // MaxSkillLevel, and rhs is at most MaxSkillLevel. For example, with a maximum of 10,
        // going from 9 to 10 is compared but going from 10 to 9 is not.
        if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
        {
            // tradeSkillCoefficient
            var lhsModifier = Modifiers[lhs];
            var rhsModifier = Modifiers[rhs];
            var tradeSkillCoefficientDif = rhsModifier.tradeSkillCoefficient - lhsModifier.tradeSkillCoefficient;
            var canAddForCoeff = MathHelper.AreFloatsNotEqual(tradeSkillCoefficientDif, 0);
            // forceEquals adds the trade row even when both levels have the same coefficient, and
            // in that case the bracketed change is left empty.
            if (canAddForCoeff || forceEquals)
            {
                var sign = tradeSkillCoefficientDif > 0 ? "+" : string.Empty;
                list.Add(new ItemInfo(
                        TradeString.Localize(ELCategory.Tooltip),
                        ("+" + UIHelper.PercentToStringAdv(rhsModifier.tradeSkillCoefficient - _baseTradeModifier, true)).SetColor(captionColor),
                        canAddForCoeff
                            ? ("(" + sign + UIHelper.PercentToStringAdv(tradeSkillCoefficientDif, true) + ")").SetColor(skillPositive)
                            : string.Empty));
            }

            // amortizationPenalty
            var amortizationPenaltyDif = lhsModifier.amortizationPenalty - rhsModifier.amortizationPenalty;
            // The difference is lhs minus rhs because a falling penalty is an improvement: going
            // from 0.2 to 0.15 gives +0.05. Unless forceEquals is set, the row also needs the rhs
            // penalty to differ from the global reference.
            var bothSkillsNotSame = MathHelper.AreFloatsNotEqual(rhsModifier.amortizationPenalty, _baseAmortization);
            var canAddForAmort = MathHelper.AreFloatsNotEqual(amortizationPenaltyDif, 0);
            // Unlike the trade row, forceEquals cannot add this row when the two penalties are
            // equal.
            if (canAddForAmort)
            {
                if (bothSkillsNotSame || forceEquals)
                {
                    var sign = amortizationPenaltyDif > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(
                        AmortizationString.Localize(ELCategory.Tooltip),
                        ("+" + UIHelper.PercentToStringAdv(_baseAmortization - rhsModifier.amortizationPenalty, true)).SetColor(captionColor),
                        canAddForAmort
                            ? ("(" + sign + UIHelper.PercentToStringAdv(amortizationPenaltyDif, true) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }
            
            // lootAmountCoefficient
            var lootAmountCoefficientDif = rhsModifier.lootAmountCoefficient - lhsModifier.lootAmountCoefficient;
            // Loot uses 1 as its neutral value. The row needs a real change and, unless
            // forceEquals is set, an rhs coefficient other than 1; for example, going from 1.1 to
            // 1.3 shows +0.3 in total and a +0.2 change.
            var bothSkillsLessChg = MathHelper.AreFloatsNotEqual(rhsModifier.lootAmountCoefficient, 1);
            var canAddForLootChg = MathHelper.AreFloatsNotEqual(lootAmountCoefficientDif, 0);
            if (canAddForLootChg)
            {
                if (bothSkillsLessChg || forceEquals)
                {
                    var sign = lootAmountCoefficientDif > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(
                        LootString.Localize(ELCategory.Tooltip),
                        ("+" + UIHelper.PercentToStringAdv(rhsModifier.lootAmountCoefficient - 1, true)).SetColor(captionColor),
                        canAddForLootChg
                            ? ("(" + sign + UIHelper.PercentToStringAdv(lootAmountCoefficientDif, true) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }
        }

        return list;
    }
}
