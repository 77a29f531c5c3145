/// <summary>
/// Totals tracked for stats; CompanyProductsOwned and CompanyServicesOwned alias ProductCompany and
/// MoneyCompany, so each pair shares one value.
/// </summary>
public enum ETotalStatKey
{
    Carriages,
    Locomotives,
    ProductCompany,
    MoneyCompany,
    HiredMercs,
    CompanyProductsOwned = ProductCompany,
    CompanyServicesOwned = MoneyCompany,
}
