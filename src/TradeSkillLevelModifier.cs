/*
 * Per-level trade entry. lootAmountCoefficient defaults to 1, meaning no bonus, and the Inspector
 * slider keeps amortizationPenalty between 0.01 and 0.2.
 */
using System;
using UnityEngine;

[Serializable]
public class TradeSkillLevelModifier : BaseSkillLevelModifier
{
    public float tradeSkillCoefficient;
    [Range(0.01f, 0.2f)]
    public float amortizationPenalty = 0.2f;
    public float lootAmountCoefficient = 1f;

    [Header("Ability")]
    public float marauderMoneyModifier = 2f;
}
