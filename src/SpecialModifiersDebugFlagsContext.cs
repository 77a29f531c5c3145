/*
 * Holds toggles for debug output, test features and logging as inspector-editable fields, grouped
 * under headers. Fields without an initializer default to false, like most flags here.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialModifiersDebugFlagsContext : BaseSpecialModifiersContext
{
    [Header("WorldMap")]
    public bool DisableStopInNpcNode;
    public bool ShowWorldMapDebugInfo;
    [Header("Debug Flags")]
    public bool showPreloaderDebugMessage = false;
    public bool ShowDebugInfoRndGoodsPermutation = false;
    public bool ShowMessageCopyToClipboard = false;
    public bool showAuctionMembersMoney = false;
    public bool CopyPathSaveFileToClipboard = false;
    public bool personPoolConsoleMessages = false;
    public bool questManagerConsoleMessages = false; 
    public bool economyGoodsWorth = false;
    public bool stationCompanyInfluence = false;
    public bool newGameStatisticDebugInfo = false;
    public bool showSaveTime = false;
    [Header("New Features")]
    public bool onlyMeleeInCarriage = false;
    public bool characterWalkOnStation = false;
    public bool EnableRndTraderInNpcCamp = false;
    public bool visibleGameSessions = false;
    public bool enableEconomyInfoSubscription = false;
    public bool showEmptyLinesInStatistic = false;
    public bool enableLevelByScore = false;
    public bool worldMapTest = false;
    public bool enableBanners = false;
    public bool testUISounds = false;
    public bool testMoneyFormat = false;
    [Header("Tutorial")]
    public bool drawTutorialDebug = false;
    [Header("Common")]
    public bool useUnityRndInWorldObjects = false;
    [Header("Economy")]
    public bool AddAllProductCompanyInTown = false;
    public bool AddAllServiceCompanyInTown = false;
    /// <summary>
    /// This is the only flag in the class whose initializer is true.
    /// </summary>
    public bool handleCrashes = true;
    /// <summary>
    /// The folder starts empty. The two file names are bare names with no directory part.
    /// </summary>
    public string localizationLogFolder = string.Empty;
    public string exceptionFileName = "exceptins.txt";
    public string outputFileName = "result.txt";
    [Header("Localization")]
    public bool EnableLocalizationLog = false;
    [Header("Characters")]
    public bool drawRiderDebugInfo;
}
