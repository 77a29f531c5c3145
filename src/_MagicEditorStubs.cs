using System;
using UnityEngine;

/// <summary>
/// One hardcore option setting: its flag, a coefficient and a value.
/// </summary>
[Serializable]
public struct Difficulty
{
    /// <summary>
    /// One flag per entry, although EHardcoreOptions is a flags type.
    /// </summary>
    public EHardcoreOptions flag;
    public float koeff;
    public float value;
}
/// <summary>
/// Change in dialog attitude toward a faction, one entry per player choice.
/// </summary>
[Serializable]
public struct DlgAttitudeParams
{
    public FactionRef faction;
    public int dlgAttitudeByAttack;
    public int dlgAttitudeBandito;
    public int dlgAttitudeByRun;
    public int dlgAttitudeByPay;
}

/// <summary>
/// Save kinds; the int values may be stored, so new members go at the end.
/// </summary>
public enum ESaveType : int
{
    Current, // Это последний сейв из ручных и менюшных
    Quick, // Быстрый
    MenuAndCrash, // Это сейвы Пауза - Сохранить и Автоматические по краху игры или при нахождении сообщения о крахе
    User, // Ручной сохраняемый через меню сейвов
    Victory,
    DLC1Victory,
    Auto,
    SaveExclusive,
    Unknown,
}

#region - LL

/// <summary>
/// Localization categories; Default is kept in the database but cannot be passed to the
/// localization layer.
/// </summary>
public enum ELCategory
{
    Default,        // Нельзя передать в LL, но хранится в базе

    UGUI,           // только для widgetLocalizer
    GameLogic,      // Все что относится к игре вцелом. Окна, надписи, в общем контент никак не привязанный к ассетам.
    Name,           // Имя
    Tutorial,       // Туториал
    Tooltip,        // Тултипы
    Talk,           // Диалоги
    Quest,          // Квесты
    Event,          // Ивенты
    Items,          // Предметы, в том числе и юоты, диско шары, провиант
    Carriage,       // Вагоны
    Person,         // Персонажи
    PhysUnits,      // Физические величины
    Balloon,        // Баллуны
    DialogPhrases,  // Фразы для диалогов
    Notes,          // Заметки
    DLC1,           // Для ключей в DLC1. Вся текстовая инфа, относящаяся к DLC1, хранится здесь
    DLC1_Quests,    // Для ключей в DLC1.Quests. Вся текстовая инфа, относящаяся к квестам DLC1, хранится здесь
    DLC1_MissedText,// Для ключей в DLC1.MissedText. Вся текстовая инфа, пропущенная в DLC1
}

/// <summary>
/// Language indices may be stored or mapped to other data, so the order must not change.
/// </summary>
public enum ELLanguage : int
{
    English, // Не использовать! Будет выпилено! The value of this item must be equals to the current Ln version, see esLanguageVersion
    German,
    Russian,
    Ukrainian,
    ChineseSimplified,
    Japanese,
    ChineseTraditional,
    Polish,
    Spanish,
    French
}
#endregion - LL

/// <summary>
/// None is 0, the default for an unset mouse state.
/// </summary>
public enum EMouseState
{
    None = 0,
    LeftButtonClick,
    RightButtonClick,
    StartDrag,
    OnDrag,
    EndDrag
}

public enum EAreaAggressiveType
{
    NotAggressive,
    Aggressive,
}

/// <summary>
/// Attitude runs from best to worst, so a larger value means a worse attitude.
/// </summary>
public enum EAttitude : int
{
    VeryGood,
    Good,
    Normal,
    Bad,
    VeryBad
}

/// <summary>
/// NuOfBehaviors counts the behaviors and must stay last.
/// </summary>
public enum ECharacterBehavior
{
    Default = 0,
    HoldHosition,
    TurretSupport,          //поддерживает огнем турели в указанном вагоне
    TenderSupport,          //поддерживает битуром котлы в указанном вагоне и у себя
    ExtinguishFire,         //бегает по вагонам из бочки на огонь выливает
    FixCarriage,            //чинит ранения вагонов и котлы котельные вагонов
    NuOfBehaviors
}

public enum ECharacterType
{
    Normal,
    Woman,
    Bigman,
}

/// <summary>
/// NumOf counts the cursor types and must stay last.
/// </summary>
public enum ECursorType
{
    Default,
    Enemy,
    Fire,
    FixPoint,
    Coal,
    Heal,
    Turret,
    Speak,
    Stand,
    Sit,
    Knife,
    Bomb,
    Dynamite,
    TurretTarget,
    Sniper1,
    Sniper2,
    Sniper3,
    Disabled,
    Water,
    NumOf,
}

public enum EGameComplexity
{
    Easy,
    Medium,
    Hard,
}

/// <summary>
/// Flags can be combined; a game with the add-on could hold Base | Dlc1 = 5.
/// </summary>
[Flags]
public enum EGameContentFlags
{
    Base = 1 << 0,
    TrainiumEdition = 1 << 1,
    Dlc1 = 1 << 2,
    None = 0,
    DLC1 = Dlc1,
}

/// <summary>
/// Each level's value is its number minus one, so L10 = 9.
/// </summary>
public enum EGameLevel
{
    L1 = 0,
    L2 = 1,
    L3 = 2,
    L4 = 3,
    L5 = 4,
    L6 = 5,
    L7 = 6,
    L8 = 7,
    L9 = 8,
    L10 = 9,
}

public enum EGameProgress
{
    Unknown,
    PlayingSandbox,
    PlayingCampaign,
    CampaignWon,
    PlayingDLC1,
    DLC1Won,
    NotStarted = Unknown,
    PlayingStoryline = PlayingCampaign,
    Sanbox = PlayingSandbox,
    Coupon = PlayingCampaign,
}

/// <summary>
/// Options combine bitwise; NoSaves | FightLevel = 5.
/// </summary>
[Flags]
public enum EHardcoreOptions
{
    NoSaves = 1 << 0,
    StartMoney = 1 << 1,
    FightLevel = 1 << 2,
    GoodsTradingProfit = 1 << 3,
    ContractProfit = 1 << 4,
    ContractTime = 1 << 5,
    NoTradingClues = 1 << 6,
    NPCAggressionLevel = 1 << 7,
}

internal enum EInfoDialogButtons
{
    RightButtonNo,
    LeftButtonYes,
    CenterButton,
}

public enum ECarriageLocation
{
    Train,
    Depot_Repair_Line,
    Depot_Shop_Line,
}

public enum ELevelSelectionKind
{
    Exact, ToNearest, ToLower, ToHigher,
}

public enum ENpcAreaLandscape
{
    Prairie,
    Mountain,
}

public enum EGridType
{
    StationGrid,
    PlayerGrid,
    DepotGrid,
}

public enum EItemHolderType
{
    PlayerChest,
    Slot,
    MarketChest,
    // A person's inventory that the player doesn't own (Inventory.HolderType): the trader's stock, which the trade code reads as MarketChest.
    EnemyInventory = MarketChest,
}

public enum EItemQualityType
{
    Common,
    Rusty,
    Enchanced,
    Legendary
}

public enum EItemType
{
    EconomyItem,
    EconomyItemContainer,
    Chest, //without inventory, but with name (equip slot)
    QuestItem,
    MeleeWeapon,
    RangeWeapon,
    Turret,
    BigTurret,
    Potion, //gives lasting effect at time
    WaterTank,
    Assortment,
    BigItem,
    ThrowableItem,
    Carriage,
    Tool,
    Gun,
}

/// <summary>
/// Flags, so one consumable can both boost and restore, e.g. BoostAgility | RestoreHP = 8 + 128 =
/// 136.
/// </summary>
[Flags]
public enum EConsumableType     // Flags, because used for consumable items, where it is needed to have opportunity for an item to have combination of types.
{
    InstantEffect = 1 << 0,     // for instant effect, e.g. Heal: 1 point of HP withous any lasting effect
    BoostStrength = 1 << 1,     // for boost of Strength
    BoostWillpower = 1 << 2,    // for boost of Willpower
    BoostAgility = 1 << 3,      // for boost of Agility
    BoostIntellect = 1 << 4,    // for boost of Intellect
    BoostEvasion = 1 << 5,      // for boost of Evasion
    BoostResistance = 1 << 6,   // for boost of Resistance
    RestoreHP = 1 << 7,         // for restoration of top counter of Health Point (not condition)
    RestoreAbility = 1 << 8,    // for restoration of counter of active abilities charge
    RestoreMorale = 1 << 9,     // for restoration of morale counter
    PermanentEffect = 1 << 10,  // for special items with permanent effect, e.g. Silver Bullets, which are placed in Beltline and don't disappear after single usage
}


/// <summary>
/// Each upgrade is one bit, so a carriage's upgrades fit in a single int.
/// </summary>
[Flags]
public enum ECarriageUpgrade
{
    Armor = 1 << 0,
    Durability = 1 << 1,
    FireProtect = 1 << 2,
    Cargo = 1 << 3,
    Smuggle = 1 << 4,
    PassengerClass = 1 << 5,
    Hospital = 1 << 6,
    EnginePower = 1 << 7,
    EngineConsumption = 1 << 8,
    TenderSize = 1 << 9,
    EngineBooster = 1 << 10,
    HospitalMedKit = 1 << 11,
}

/// <summary>
/// Carriage type bits; a mask such as Locomotive | Tender = 3 can match several types.
/// </summary>
[Flags]
public enum ECarriageType
{
    Locomotive = 1 << 0,
    Tender = 1 << 1,
    Passengers = 1 << 2,
    Cargo = 1 << 3,
    Caboose = 1 << 4,
    OpenPlatform = 1 << 5,
    CannonPlatform = 1 << 6,
    HealCarriage = 1 << 7,
}

/// <summary>
/// None is 0 so an empty mask means no cheats were used.
/// </summary>
[Flags]
public enum ECheatType
{
    None = 0,
    Money = 1 << 0,
    Teleport = 1 << 1,
    Shares = 1 << 2
}

public enum EFixPointType
{
    Carriage,
    Wheel,
    Boiler,
}

/// <summary>
/// Values are one bit each, but the enum is not marked Flags.
/// </summary>
public enum EGraphKind
{
    None = 0x00,
    Forward = 0x01,
    Backward = 0x02,
    Bidriectional = 0x04,
}

/// <summary>
/// NumberOf counts the commands and must stay last.
/// </summary>
public enum EInteractiveCommand : int
{
    UseTurret = 0,
    NumberOf,
}

public enum ECaptionState
{
    Idle,
    PlayerPresent,
    WayEnable,
    WayDisable,
    NoWay,
    Near = WayEnable,
    Far = WayDisable,
}

public enum ECentralPlaceInfo
{
    None = 0,
    NpcArea,
    HistoryEvents,
    Economy,
    Teleport,
    Attutude,
    WorldMapMovement,
    ShareHolders,
    PersonPool,
    TrainInfo,
    JailInfo,
    Character,
    SoundManager,
    GameLevelByScore,
    QuestManager,
    Depo,
    Arsenal,
    AiTrader
}


/// <summary>
/// Bit values let sides be tested as a mask, though the enum is not marked Flags.
/// </summary>
public enum ESide
{
    Neutral = 1 << 0,
    Ally = 1 << 1,
    Enemy = 1 << 2,
    Allied = Ally,
}

[Flags]
public enum EArmyFlags
{
    Bandit = 1 << 0,
    Indian = 1 << 1,
    Union = 1 << 2,
    Confederate = 1 << 3,
    KKK = 1 << 4,
    Enemy = 1 << 5,
    Friendly = 1 << 6,
    Modern = 1 << 7,
    None = 0,
    Any = Bandit | Indian | Union | Confederate | KKK | Enemy | Friendly | Modern,
}

/// <summary>
/// Values are fixed by hand; keep them when adding entries, since they may be matched by number.
/// </summary>
public enum EAchievement
{
    ECONOMY_CASH_10K                        = 0,
    ECONOMY_CASH_25K                        = 1,
    ECONOMY_CASH_50K                        = 2,
    TRAIN_BUY_SIERRA                        = 3,
    ACTION_WIN_AUCTION                      = 4,
    ACTION_KILL_X_WANTED                    = 5,
    TRAIN_COLLECT_ALL_LOCOMOTIVES           = 6,
    ATTITUDE_BECOME_WANTED                  = 7,
    QUESTS_FIND_ALL_SIBLINGS                = 8,
    ROADS_OPEN_ALL                          = 9,
    ECONOMY_EARN_MONEY_FROM_DEPOSIT         = 10,
    TRAIN_GET_MAX_SPEED_X                   = 11,
    QUESTS_PASSENGER_DELIVERY_X             = 12,
    QUESTS_COMPLETE_X                       = 13,
    QUESTS_WIN_THE_GAME                     = 14,
    QUESTS_CARGO_DELIVERY_X                 = 15,
    ECONOMY_OWN_X_PROPERTIES                = 16,
    ACTION_KILL_X_ENEMIES                   = 17,
    ECONOMY_SUCCESSFUL_SMUGGLINGS_X         = 18,
    ECONOMY_OWN_3_OIL_WELLS                 = 19,
    ECONOMY_OWN_PRODUCTION_CHAIN            = 20,
    QUESTS_DELIVER_X_MESSAGES_IN_TIME       = 21,
    ACTION_DOUBLE_KILL                      = 22,
    ACTION_TRIPPLE_KILL                     = 23,
    TRAIN_COVER_380K_KM_BY_ONE_LOCO         = 24,
    TRAIN_COVER_X_MILES                     = 25,
    ECONOMY_EARN_X_MONEY                    = 26,
    ATTITUDE_UNION_FRIEND                   = 27,
    ATTITUDE_CONFEDERATE_FRIEND             = 28,
    READ_CREDITS_ACHIEVEMENT                = 29,
}

public enum EAbilityType
{
    ActiveAbility = 0,
    PassiveAbility = 1,
    BoostAbility = 2,
    TargetAbility = 3,
}

/// <summary>
/// MaxIndex is 3 and counts the directions, e.g. as an array size.
/// </summary>
public enum ERailroadDirection
{
    Left = 0,
    Direct = 1,
    Right = 2,
    MaxIndex,
}

/// <summary>
/// Goods values are fixed by hand and may index arrays, so keep them.
/// </summary>
public enum EEconomyGoodsType : int
{
    Cotton = 0,
    Steel = 1,
    Oil = 2,
    Food = 3,
    Fur = 4,
    Tobacco = 5,
    Alcohol = 6,
    Weapons = 7,
    Coal = 8,
    Cloth = 9,
    Jewelry = 10,
    Tools = 11,
    Medicines = 12,
    Bricks = 13,
    HumanResource = 14,
    StationGoods = 15,
}

[Flags]
public enum EAccidentRequirement
{
    Nothing = 0,
    NeedsPassengerSpace = 1 << 0,
    NeedsCargoSpace = 1 << 1,
    NeedsTeamSpace = 1 << 2,
    NeedsHealing = 1 << 3,
    NeedsRepair = 1 << 4,
}

public enum EAccidentType
{
    Passenger,
    GoodsDelivery,
    Trader,
    Mercenary,
    BreakOneCarriage,
    BreakWholeTrain,
    HelpForHours,
    GoodsSeller,
    Courier,
    NPCAction
}

/// <summary>
/// AllTypes is int.MaxValue, which sets every bit but the sign, so it matches any single cell type.
/// </summary>
[Flags]
public enum ECellType
{
    Empty = 1 << 0,
    CarriageLinkTail = 1 << 1,
    CarriageLinkHead = 1 << 2,
    AllySpawnPoint = 1 << 3,
    EnemySpawnPoint = 1 << 4,
    WindowPoint = 1 << 5,
    FireBoxPoint = 1 << 6,
    TenderPoint = 1 << 7,
    Disabled = 1 << 8,
    DoorPoint = 1 << 9,
    Cargo = 1 << 10,
    Turret = 1 << 11,
    DevicePoint = 1 << 12,
    /// <summary>
    /// A cell can combine types, e.g. DoorPoint | Disabled = 512 + 256 = 768.
    /// </summary>
    AllTypes = int.MaxValue,
    None = 0,
    Free = Empty,
    LinkHead = CarriageLinkHead,
    LinkBack = CarriageLinkTail,
    Engine = FireBoxPoint,
    Tender = TenderPoint,
    Living = 1 << 13,
    Passenger = Free | Living,
    BarrierLeft = 1 << 14,
    BarrierRight = 1 << 15,
    OuterDrop = 1 << 16,
}

public enum EMiniGameZoneKind
{
    None = 0,
    Close = 1,
    Middle = 2,
    Distant = 3,
    Invalid = 4,
}

/// <summary>
/// Precondition an AI unit must meet before its action runs; None runs the action at once.
/// </summary>
public enum EPreconditionKind
{
    None, // No precondition, works right away
    EnemyCheckSkillsFindTargetsAccordingly, // Enemy uses after check skill: move to nearest enemy sight and look for wanted target, carry2close attack or support
    EnemyUseShelter, // Enemy uses after check skill: move to nearest enemy sight point, behind the cover, carry2close attack or support
    EnemyEnterCarriage, // So far the same as EnemyUseShelter but enters carriage
    EnemyWaitForTheTrain, // Enemy uses after check skill: move to nearest enemy sight point and stay there waiting for the train
    EnemyAttackAndMove, // Enemy uses after check skill: move to enemy sight point in front of the train and attack
    EnemyTurretSupport, // Enemy uses after check skill: move to nearest turret and supports it with fire
    EnemyAttackSupport, // Enemy uses after check skill: move to enemy sight point near friendly and attacks the same target, if has no target then attack someone
    EnemyWorkInBoostPoint, // Enemy uses after check skill, carry2close forward: move to enemy sight nearest to coal or water and boost the train
    AllyOnHoldFixPrecondition, // Ally uses after check skill: move to FixPoint and tries to repair it for some time
    EnemyFindAndMoveToTrainExitPoint, // Enemy uses after check skill: move to nearest TrainExitPoint, tries to reach point B
}

public enum EBankOperationType
{
    Credit = 0,
    Deposit = 1
}

public enum EHintTrigger
{
    Button2D,
    InteractiveObject
}

public enum EHintType
{
    Info,
    RequireAction,
    Scenario,
    InfoRequired,
    No,
}

public enum EHistoryEventType
{
    Global,
    Fire,
    Epidemic,
    Wealth,
    Revolution,
    War,
    Wanted,
    Storyline,
    Demand,
    Auction,
    Mail,
    Production,
    Consumption,
    GoodsNeutral
};

public enum EHistoryEventRndType
{
    Fire,
    Wealth,
    Epidemic,
    Demand,
    Wanted,
    Production,
    Consumption,
    GoodsNeutral
};

public enum EMailType { FYI, MandatoryQuest, OptionalQuest };

public enum ENodeSearchKind
{
    First,
    Closest,
    ClosestToTrain,
    ClosestToPoint,
    PointIsInRange,
    FurthestFromTrain,
    FurthestFromPoint,
    NumberOf,
    Max = NumberOf,
};

public enum EAuctionType
{
    Company,
    Share
}

public enum EActionPanelCommand
{
    Detach,
    FixJoint,
    Heal,
    UseBeltItem,
    NumberOf,
}

public enum ERailroadSegmentKind
{
    None,
    Straight,
    Turn,
    Bridge,
    Junction,
    NumberOf
};

public enum ERailroadSegmentCurveType
{
    None,
    Point,
    Line,
    Arc,
    Composite,
    Invalid = None,
};

/// <summary>
/// The value is the signed turn; negative turns left and 0 goes straight.
/// </summary>
public enum ENextSectionType : int
{
    Left18 = -18,
    Left07 = -7,
    Direct = 0,
    Right07 = 7,
    Right18 = 18,
};

/// <summary>
/// Each discount is one bit, so a bit test for one discount matches only masks holding it.
/// </summary>
[Flags]
public enum EDiscountMask
{
    None = 0,
    Attitude = 1,
    TraderSkill = 2,
    ByQuantity = 8,
    Amortization = 4,
}

/// <summary>
/// Months start at 1, so a month number maps straight to its member.
/// </summary>
public enum EMonths
{
    Jan = 1,
    Feb,
    Mar,
    Apr,
    May,
    Jun,
    Jul,
    Aug,
    Sep,
    Oct,
    Nov,
    Dec
}


public enum EPassengerCarriageClass
{
    ClassI = 0,
    ClassII = 1,
    ClassIII = 2
};

public enum EPayment
{
    None,
    QuestCargo,
    QuestPessangers,
    QuestWanted,
    QuestOther,
    Goods,
    Items,
    StationCompany,
    Bank,
    CharacterHire,
    CharacterHealing,
    CharacterJail,
    CarriageRepair,
    CarriageUpgrade,
    CarriageTrade,
    Fee,
    Loot,
    UnlockRoad,
    StationCompany2,
    BankCredit,
    BankCreditPercents,
    BankDeposit,
    BankDepositPercents,
    BribesOnRoad,
    Cash,
    SubscriptionEconomyNews,
};

public enum EPersonStatState
{
    Alive,
    Dead,
    Lost
};

public enum EPerkType
{
    AttributeIncreasePerk = 0,
    SpecialAbilityCharacterPerk = 1,
    SpecialAbilityWeaponPerk = 2,
    SkillGrowSpeedPerk = 3,
    SkillGrowPerk = 4,
    ExperiencePerk = 5,
    OtherPerks = 6
};

/// <summary>
/// Bit values let one check test several scene kinds at once, e.g. Station | Action = 12.
/// </summary>
[Flags]
public enum ESceneType
{
    MainMenu = 1 << 0,
    WorldMap = 1 << 1,
    Station = 1 << 2,
    Action = 1 << 3,
};

public enum ESkillGroup
{
    Intellect,
    Strength,
    Agility,
    WillPower,
    General,
};

public enum EEconomyType
{
    Small_1,
    Small_2,
    Middle_1,
    Middle_2,
    Middle_3,
    Large_1,
    Large_2,
    Large_3,
    NPC_Civilian,
    NPC_Natives,
    NPC_Bandit,
    NPC_Union,
    NPC_Confederate
}

public enum EFraction { Civilian, Natives, Bandit, Union, Confederate, Civil = Civilian, Bandits = Bandit, UnionArmy = Union, ConfedericatArmy = Confederate };

public enum ESkillItemType
{
    Active,
    Enabled,
    Disabled
};
