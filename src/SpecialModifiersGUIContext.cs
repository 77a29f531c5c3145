/*
 * Holds the UI settings that designers edit in the Unity inspector: fonts, colors, sprites,
 * prefabs, hotkeys, tooltip and dialog timings, and newspaper texts. Most members are plain
 * serialized fields with defaults. A few methods turn game values into assets or strings: a random
 * newspaper name, a town-building icon and its tooltip, and a turret ammo icon.
 * SpecialModifiersGUIHolder closes the shared generic holder over this context.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpecialModifiersGUIContext : BaseSpecialModifiersContext
{
    [Header("Balloon params")]
    [Tooltip("seconds")]
    public float showTime = 5.0f;

    [Header("Common")]
    public Font bigFont;
    public Font smallFont;
    public Font oldSmallFont;
    public Material flagMaterialUS;
    public Material flagMaterialConf;

    /// <summary>
    /// Five fragility levels. Range limits each one to 0–2 only in the inspector slider. The
    /// defaults rise in steps of 0.5, from 0.0 to 2.0.
    /// </summary>
    [Range(0.0f, 2.0f), Header("Fragility range")]
    public float FragilityVeryLow = 0.0f;
    [Range(0.0f, 2.0f)]
    public float FragilityLow = 0.5f;
    [Range(0.0f, 2.0f)]
    public float FragilityNormal = 1.0f;
    [Range(0.0f, 2.0f)]
    public float FragilityHigh = 1.5f;
    [Range(0.0f, 2.0f)]
    public float FragilityVeryHigh = 2.0f;

    /// <summary>
    /// The flamability levels follow the same scheme as the fragility levels: a 0–2 inspector
    /// slider and defaults in 0.5 steps.
    /// </summary>
    [Range(0.0f, 2.0f), Header("Flamability range")]
    public float FlamabilityVeryLow = 0.0f;
    [Range(0.0f, 2.0f)]
    public float FlamabilityLow = 0.5f;
    [Range(0.0f, 2.0f)]
    public float FlamabilityNormal = 1.0f;
    [Range(0.0f, 2.0f)]
    public float FlamabilityHigh = 1.5f;
    [Range(0.0f, 2.0f)]
    public float FlamabilityVeryHigh = 2.0f;

        public Color clrCarriageUpgradeProgressBar;

    /// <summary>
    /// With an empty list this returns a fixed placeholder instead of indexing. Otherwise it picks
    /// an element by an index from Game.random.Range(0, Count).
    /// </summary>
    public string RndNewspaperName
    {
        get { return (newspaperNameList.Count == 0) ? "Newspaper name" : newspaperNameList[Game.random.Range(0, newspaperNameList.Count)]; }
    }

    /// <summary>
    /// This list is the only source of names for RndNewspaperName.
    /// </summary>
    public List<string> newspaperNameList;

    public string newsPrice = "5 Cents";
    public string newsHeader = "CHRONICLE TIMES";
    public string newsContent1 = "Memphis and Birmingham Joined by Rail!";

    /// <summary>
    /// TextArea(3, 5) gives a multi-line edit box in the inspector, between three and five lines
    /// tall.
    /// </summary>
    [TextArea(3, 5)]
    public string newsContent2 = "Paterson Railways goes to action and lays track between Memphis and Birmingham. Passenger traffic surges along the new route.";

    [Header("Game over newspaper")]
        public Sprite newsImg;
        public Sprite newsImage;

    /// <summary>
    /// These DLC1 fields mirror the header, headline, body and image fields of the base newspaper.
    /// </summary>
    public string newsHeaderDLC1 = "CHRONICLE TIMES";
    public string newsContent1DLC1 = "New Rail-Rolling Plant Constructed!";

    [TextArea(3, 5)]
    public string newsContent2DLC1 = "----------------- ------------ ------ ----";

    public Sprite newsImageDLC1;

    [Header("UI colors")]
    public Color hotKeyColor;
    public Color clrItemTagPriceEnable;
    public Color clrItemTagPriceDisable;

    [Header("ToolTip params")]
    public Vector2 toolTipOffset = new Vector2(10f, 10f);
    public float toolTipScale = 1.0f;
    /// <summary>
    /// Range clamps this value to 24–72 only in the inspector. Code can still assign other sizes.
    /// </summary>
    [Range(24, 72)]
    public int toolTipFontSize = 48;
    public float turorialToolTipScale = 1.3f;

    /// <summary>
    /// The show and hide times of the tooltip flash are separate, so the flash can stay visible
    /// longer than it stays hidden: 0.6 s on and 0.1 s off by default.
    /// </summary>
    [Tooltip("seconds")]
    public float toolTipFlashShow = 0.6f;
    [Tooltip("seconds")]
    public float toolTipFlashHide = 0.1f;

    public Color toolTipDefaultColor;
    /// <summary>
    /// The curve that shapes the tooltip flash over its show and hide times.
    /// </summary>
    public AnimationCurve toolTipFlashCurve;

    [Header("Action panel commands")]
    public Sprite stopAnyActionButtonIcon;
    public Sprite driverActionButtonIcon;
    public Sprite extinguishActionButtonIcon;
    public Sprite repairActionButtonIcon;
    public Sprite healActionButtonIcon;
    public Sprite holdActionButtonIcon;
    public Sprite attackActionButtonIcon;
    public Sprite meleeAttackActionButtonIcon;
    public Sprite reloadActionButtonIcon;
    public Sprite sitActionButtonIcon;
    public Sprite standActionButtonIcon;
    public Sprite exitActionButtonIcon;

    [Header("Rich text colors")]
    public Color rtfColorC;
    public Color rtfColorD;
    public Color rtfColorC1;
    public Color rtfColorC2;
    public Color rtfColorC3;
    public Color rtfColorC4;
    public Color rtfColorC5;

    [Header("Debug info colors")]
    public Color clrDbgCivilian;
    public Color clrDbgIndian;
    public Color clrDbgBandits;
    public Color clrDbgArmy;

    [Header("Common sprites")]
    public Sprite whiteSprite;
    public Sprite imprisonedSprite;

    [Header("Economy goods trend icon")]
    public Sprite iconGoodsTrandUp;
    public Sprite iconGoodsTrandDown;
    public Sprite iconGoodsTrandMinority;

    [Header("Fraction icons")]
    public Sprite iconNatives;
    public Sprite iconBandits;
    public Sprite iconUnion;
    public Sprite iconConfederate;

    [Header("Fractions big icons")]
    public Sprite iconNativesBig;
    public Sprite iconBanditsBig;
    public Sprite iconUnionBig;
    public Sprite iconConfederateBig;

    [Header("Economy icons")]
    public Sprite DealResultIconGood;
    public Sprite DealResultIconBetter;
    public Sprite DealResultIconTheBest;
    public Sprite MoneyIcon;

    public float itemOffset = 0;

        public Sprite emptyIcon;

    [Header("Town building icons")]
    public Sprite TownBuildingIconBank;
    public Sprite TownBuildingIconHospital;
    public Sprite TownBuildingIconShopGuns;
    public Sprite TownBuildingIconShopItems;
    public Sprite TownBuildingIconSheriff;
    public Sprite TownBuildingIconPostOffice;
    public Sprite TownBuildingIconUniversity;
    public Sprite TownBuildingIconHaunt;
    public Sprite TownBuildingIconDrugstore;
    public Sprite TownBuildingIconUnknown;
    /// <summary>
    /// An unvisited building always gets the unknown icon, whatever its type. A visited building
    /// maps through the switch. Any type without a case there also falls back to the unknown icon.
    /// </summary>
    public Sprite GetTownBuildingIcon(ETownBuilding type, bool isVisited)
    {
        if (isVisited == false)
            return TownBuildingIconUnknown;

        switch (type)
        {
            case ETownBuilding.Bank:
                return TownBuildingIconBank;
            case ETownBuilding.Hospital:
                return TownBuildingIconHospital;
            case ETownBuilding.ShopGuns:
                return TownBuildingIconShopGuns;
            case ETownBuilding.ShopItems:
                return TownBuildingIconShopItems;
            case ETownBuilding.Sheriff:
                return TownBuildingIconSheriff;
            case ETownBuilding.PostOffice:
                return TownBuildingIconPostOffice;
            case ETownBuilding.Haunt:
                return TownBuildingIconHaunt;
            case ETownBuilding.Drugstore:
                return TownBuildingIconDrugstore;
        }

        return TownBuildingIconUnknown;
    }

    /// <summary>
    /// The localized "Unknown building" text is computed first so that it serves as the result for
    /// unvisited buildings. For visited buildings the text comes from
    /// Building.GetLocalizedToolTipText.
    /// </summary>
    public string GetBuildingIconToolTipText(ETownBuilding type, bool isVisited)
    {
        string result = "Unknown building".Localize();

        if (isVisited == false)
            return result;

        result = Building.GetLocalizedToolTipText(type);

        return result;
    }

    [Header("Carriage property icons")]
    public Sprite carriagePropertyIconHp;
    public Sprite carriagePropertyIconMass;
    public Sprite carriagePropertyIconArmor;
    public Sprite carriagePropertyIconCrewSize;
    public Sprite carriagePropertyIconCargoSize;
    public Sprite carriagePropertyIconPassangerSize;
    public Sprite carriagePropertyIconTurretSlots;
    public Sprite carriagePropertyIconHealingMaterial;
    public Sprite carriagePropertyIconHealAmount;
    public Sprite carriagePropertyIconSmuglersHide;
    public Sprite carriagePropertyIconDurability;
    public Sprite carriagePropertyIconCondition;
    public Sprite carriagePropertyIconPower;
    public Sprite carriagePropertyIconMaxPussingWeight;
    public Sprite carriagePropertyIconTender;
    public Sprite carriagePropertyIconConsumption;
    public Sprite carriagePropertyIconBoostTime;
    public Sprite carriagePropertyIconBoostPower;
    public Sprite carriagePropertyIconBreakageChance;
    public Sprite carriagePropertyIconFireProtection;
    public Sprite carriagePropertyIconProbability;
    public Sprite carriagePropertyIconMileage;

    [Header("Attitude BG")]
    public Sprite imgAttitude_M100_M90;
    public Sprite imgAttitude_M90_M70;
    public Sprite imgAttitude_M70_M40;
    public Sprite imgAttitude_M40_M20;
    public Sprite imgAttitude_M20_20;
    public Sprite imgAttitude_20_40;
    public Sprite imgAttitude_40_70;
    public Sprite imgAttitude_70_90;
    public Sprite imgAttitude_90_100;

    [Header("Attitude")]
    public Sprite iconSmileGood;
    public Sprite iconSmileBad;

    [Header("Turret icons")]
    public Sprite turretCannonBallIcon;
    public Sprite turretGatlingBulletIcon;

    /// <summary>
    /// Cannon and howitzer turrets share the cannonball icon, and gatling turrets get the bullet
    /// icon. Every other weapon type throws ArgumentOutOfRangeException, so callers must pass only
    /// these three turret types.
    /// </summary>
    public Sprite GetTurretBulletIcon(EWeaponType weaponType)
    {
        switch (weaponType)
        {
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret:
                return turretCannonBallIcon;
            case EWeaponType.GatlingTurret:
                return turretGatlingBulletIcon;
            default:
                throw new System.ArgumentOutOfRangeException("This turret weapon not supported");
        }
    }

    [Header("UI prefabs")]
    public GameObject PrefTownIconPanel;
    public GameObject PrefTownIconItem;
    public GameObject PrefTownHistoryEventPanel;
    public GameObject PrefTownHistoryEventPanelIntoStation;
    public GameObject PrefHistoryEventIcon;
    public GameObject PrefTownEffectIcon;
    public GameObject PrefBuildingDescription;
    public GameObject PrefHistoryEvent;
    public GameObject PrefTrainCargo;

    public GameObject PrefPanelScreenLoader;
    public GameObject PrefInfoPanel;
    public GameObject PrefUISounds;
    public GameObject PrefCarriageBreakage;
    public GameObject PrefPanelGoodsOnMarket;
    public GameObject PrefAuctinHolder;
    public GameObject PrefPanelTop;
    public GameObject PrefGameSceneDescription;
    public GameObject PrefNPCPreface;
    public GameObject PrefTrainInfoPanel;
    public GameObject PrefJailHolder;
    public GameObject PrefTownSmoke;
    public GameObject PrefShareHolder;
    public GameObject PrefHistoryEventTypes;
    public GameObject PrefWMShips;
    public GameObject PrefWMShipsTest;
    public GameObject PrefUIManager;
    public GameObject PrefNUDimmer;
    public GameObject PrefNUPanelTownContext;
    public GameObject PrefWorldMapRoot;
    public GameObject PrefNUPanelTrainEngine;
    public GameObject PrefStationDepoHolder;
    public GameObject PrefStationArsenalHolder;
    public GameObject PrefUIWorldMapRouteDialog;
    public GameObject PrefEconomyPileLabel;
    public GameObject PrefCreditsGameOver;
    public GameObject PrefWatermark;

    [Header("WorldMap objects prefabs")]
    public GameObject PrefWMTownFlag;

    public bool uiSoundOnPress;
    public float uiSoundVolume = 0.1f;

    [Header("Scene loader")]
    public float dimmerShowTime = 0.5f;
    public float dimmerHideTime = 0.5f;

    [Header("WorldMap")]
    public float townEffectLifeTime = 1.0f;
    public float townEffectYOffset = 70f;
    public AnimationCurve townEffectCurve;

    /// <summary>
    /// Some defaults share a key. enterDepo and stationModeButtonClickLeft are both A, and
    /// enterMarket and stationModeButtonClickRight are both D. Each field is separate, so rebinding
    /// one does not move the other.
    /// </summary>
    [Header("HotKeys")]
    public KeyCode showCustomLog = KeyCode.BackQuote;
        public KeyCode showHelp = KeyCode.F1;
        public KeyCode quickSave = KeyCode.F5;
        public KeyCode quickLoad = KeyCode.F9;
        public KeyCode escapeButton = KeyCode.Escape;
    public KeyCode showUiButton = KeyCode.U;
    public KeyCode pauseButton = KeyCode.P;
    public KeyCode reloadWeaponButton = KeyCode.R;
    public KeyCode showBoundinBoxButton = KeyCode.B;
    public KeyCode showDebugInformaionButton = KeyCode.Q;
    public KeyCode showTrainEngineStatButton = KeyCode.G;
    public KeyCode enableCameraRotationButton = KeyCode.C;
    public KeyCode showHPBarsButton = KeyCode.H;
    public KeyCode showHPLabelsButton = KeyCode.L;
    public KeyCode enterOrExitLocation = KeyCode.M;
    public KeyCode enterMarket = KeyCode.D;
    public KeyCode enterDepo = KeyCode.A;
    public KeyCode timeSpeedUp = KeyCode.KeypadPlus;
    public KeyCode timeSlowDown = KeyCode.KeypadMinus;
    public KeyCode powerUp = KeyCode.UpArrow;
    public KeyCode powerDown = KeyCode.DownArrow;
    public KeyCode brake = KeyCode.Space;
    public KeyCode faf = KeyCode.F;
    public KeyCode whistle = KeyCode.W;
    public KeyCode stationModeButtonClickLeft = KeyCode.A;
    public KeyCode stationModeButtonClickRight = KeyCode.D;
    public KeyCode skipInfoMessage = KeyCode.S;

    public string labelEmptyText = "-----";

    /// <summary>
    /// The default is an empty string, so nothing is inserted unless it is set in the inspector.
    /// </summary>
    public string spaceSimbol = string.Empty;
        /// <summary>
        /// A one-character string holding U+00A0, the no-break space. Text wrapping will not break
        /// a line at this space.
        /// </summary>
        public string moneySpacingSymbol = new string(System.Convert.ToChar(160), 1);
    public string hotKeyTemplateText = "[$key$]";

    public float actionSceneCompleteTimer = 1f;
    /// <summary>
    /// This and mineObjectName are exact GameObject names matched as strings. A renamed scene
    /// object no longer matches.
    /// </summary>
    public string cityHallFlagObjectName = "CityHallFlag";

    /// <summary>
    /// Unity appends "(Clone)" to the names of instantiated objects, so this name refers to a
    /// spawned instance, not the prefab asset itself.
    /// </summary>
    public string mineObjectName = "CoalMineView(Clone)";

    /// <summary>
    /// The cap on the number of info messages, 50 by default.
    /// </summary>
    public int maxCountInfoMessage = 50;

    [Header("Conversation colors")]
    public Color dialogOlderSentenceColor = new Color(0.4f, 0.4f, 0.4f);
    public Color dialogSentenceColor = new Color(0.1f, 0.1f, 0.1f);
    public Color dialogVariantColor = new Color(0.6f, 0.1f, 0.1f);
    public Color dialogGrayedVariantColor = new Color(0.8f, 0.8f, 0.8f);
    public Color dialogIssuedVariantColor = new Color(0.35f, 0.18f, 0.10f);

    [Header("Default action scene colors")]
    public Color defaultIncreaseHPColor = Color.green;
    public Color defaultDecreaseHPColor = Color.red;
    public Color defaultStructureDecreaseHPColor = Color.blue;
    public Color defaultCriticalHPColor = Color.red;
    public Color defaultSpeechColor = Color.yellow;
    public Color defaultStelMoneyColor = Color.yellow;
    public Color defaultStructureCriticalDecreaseHPColor = Color.blue;
    public Color defaultExperienceIncrease = new Color(0.15f, 0.7f, 0.9f);
        /// <summary>
        /// Each component is a 0–255 value divided by 255.0f to get Unity's 0–1 range. For example,
        /// 204 / 255 ≈ 0.8 gives the blue component.
        /// </summary>
        public Color clrAuctionHistoryEvent = new Color(63.0f / 255.0f, 72.0f / 255.0f, 204.0f / 255.0f);

    [Header("Common")]
    public string dialogParenthesisFormat = "c4";

    [Header("UI components")]
    public int defaultChestRowCount = 4;
    /// <summary>
    /// The default item cell size in UI units: 150 wide and 180 tall.
    /// </summary>
    public Vector2 itemSize = new Vector2(150f, 180f);
}

/// <summary>
/// Closes the generic context holder over SpecialModifiersGUIContext. It adds no members of its
/// own.
/// </summary>
[System.Serializable]
public class SpecialModifiersGUIHolder : BaseSpecialModifiersContextHolder<SpecialModifiersGUIContext>
{

}
