/*
 * Town building flags, one bit per building from Bank (1) to Warehouse (4096); None, Nothing and
 * Unknown all equal 0, so a zero value reads as any of them.
 */
using System;

[Flags]
public enum ETownBuilding
{
    Bank = 1,
    Hospital = 2,
    ShopGuns = 4,
    ShopItems = 8,
    Sheriff = 16,
    PostOffice = 32,
    Haunt = 64,
    Drugstore = 128,
    TownHall = 256,
    Depot = 512,
    Market = 1024,
    Station = 2048,
    Warehouse = 4096,
    None = 0,
    Nothing = None,
    Unknown = None,
}
