/// <summary>
/// Pairs the economy holder and context with the shared modifiers base, and gives its database
/// path.
/// </summary>
public class SpecialModifiersEconomy : BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>
{
    protected override string DbPath
    { 
        get { return "Database/System/SpecialModifiersEconomyStorage"; }
    }
}
