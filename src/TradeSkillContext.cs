/*
 * Inspector-tuned trade settings. TradeSkill reads defaultCharacterMinTradeSkillModifier (0.7 by
 * default) as its tooltip reference point.
 */
using System;
using UnityEngine;

[Serializable]
public class TradeSkillContext : BaseSkillContext<TradeSkillLevelModifier>
{
    [Header("Trade skill values")]
    public float gainMoneyPerKillModifierPerLevel = 0.02f;
    public float intellectTradeCoefficient = 0.02f;
    public float defaultCharacterMinTradeSkillModifier = 0.7f;
}
