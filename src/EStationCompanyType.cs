/// <summary>
/// Company types a station can own; the two aliases share the values of Drugstore (11) and
/// Restaurant (15), marking range ends, and Brickworks (16) falls past both.
/// </summary>
public enum EStationCompanyType
{
    CottonPlantation,
    SteelFactory,
    OilWell,
    FoodFarm,
    TobaccoPlantation,
    AlcoholDistiller,
    WeaponFactory,
    CoalMine,
    TextileManufactory,
    JewelryManufactory,
    ToolsFactory,
    Drugstore,
    Hotel,
    HaircutService,
    Bakery,
    Restaurant,
    Brickworks,
    __PRODUCTION__END__ = Drugstore,
    __SERVICE__END__ = Restaurant,
}
