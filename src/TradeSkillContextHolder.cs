/*
 * Serializable holder that closes the generic base over the trade context and modifier types.
 */
using System;

[Serializable]
public class TradeSkillContextHolder : BaseSkillContextHolder<TradeSkillContext, TradeSkillLevelModifier>
{
    
}
