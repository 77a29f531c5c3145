/*
 * Serializable holder that binds the shared base holder to SpecialModifiersEconomyContext.
 */
using System;


[Serializable]
public class SpecialModifiersEconomyHolder : BaseSpecialModifiersContextHolder<SpecialModifiersEconomyContext>
{
}
