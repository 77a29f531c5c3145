/*
 * Holds global game settings in one serializable inspector object. These cover content switches,
 * start money and reputation, scene names, score and level tuning, link and text strings, world
 * map, sound, landscape and hospital values, and credits. Most members are plain fields with
 * defaults from their initializers, and those defaults are overridden by serialized asset values.
 * GameLevelInfo is nested so that gameLevelsInfo can be edited as a list of entries in the
 * inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpecialModifiersContext : BaseSpecialModifiersContext
{
    public bool enableSwitchCamByFNKeys;

    /// <summary>
    /// The int slider covers 0 through 24 inclusive. Code can still assign values outside that
    /// range.
    /// </summary>
    [Range(0, 24)]
    public int startTimeHoursOffset;
    [EnumFlag]
    public ETimeEventFlags timeEventFlags;

    [Header("Content")]
    public bool enableTE = false;
    public bool enableDLC1 = false;
    public bool enableDLC2 = false;
    public bool enableClosedBeta = false;

    [Header("Player")]
    public float playerStartMoneyStoryLine;
    public DifficultyOptionContext[] difficultyOptions;

    [Header("DLC1")]
    public FeatureRef DLC_1_AdventureStarted_Feature;
    public QuestCounterRef DLC_1_TotalProgressCounter;
    public string DLC_1_ChapterText;
    public string DLC_1_WelcomeText;
    public Sprite DLC_1_WelcomeImage;

    [Header("Common")]
    public bool debugSounds;

    [Header("Common")]
    public bool enableDebugTools = true;
    public bool enableLocalizerWarning = true;
    public bool clearSaveFileByOldSvnRevision = true;
    public bool enableSaveObfuscation = true;
    public bool enableSaveCompression = true;
    public string encryptString = "REPLACE_WITH_KEY";
    public int skipTimeInRealTown = 1;
    public int skipTimeInNpcTown = 2;
    
    public int maxFps = 60;
    
    public float playerStartMoneySandBox = 2000f;
    public Reputation playerStartReputation = new Reputation(0f, 0.0f, 0.0f, 0.0f, 1.0f);

    public string startSceneName = "Portland";

    [Header("Game Score/level")]
    public float playerScoreFromMoney = 1f;
    public float playerScoreFromExp = 0.5f;
    public int daysCountForScoreAssessment = 7;
    public int startMaxScore = 100;
    /// <summary>
    /// The slider caps the rate at 0.3 in the inspector only.
    /// </summary>
    [Range(0f, 0.3f)]
    public float levelUpRate = 0.1f;

    [Header("Scene name")]
    public string WorldMapSceneName = "WorldMap";
    public string MainMenuSceneName = "MainMenu";
    public string PrefaceSceneName = "Preface";

    [Header("URL")]
    public string urlGameSite = "http://www.examplegame.example";
    public string urlFacebook = "https://www.facebook.com/examplegame/";
    public string urlTwitter = "https://twitter.com/examplegame";
    public string urlVK = "https://vk.com/examplegame";

    [Header("Common text info")]
    public string txtVersion = "0.9";
    /// <summary>
    /// This is a plain literal, not an interpolated string, so the braces and the word inside them
    /// stay in the value exactly as written.
    /// </summary>
    public string txtCopyright = "© 2015-{currentYear} Example Studio Limited. All rights reserved.";
    public string txtTrainiumEdition = "Trainium Edition.";
    public string txtClosedBeta = "Closed Beta Test. Not for public distribution.";

    [Header("WorldMap")]
    public DateTimeUnityEditorSpan baseWMNPCAreaRechargeTime;
    public DateTimeUnityEditorSpan baseWMNPCAreaRechargeTimeSpread;
    public ScoreBoard[] scoreBoards;

    [Header("WorldMap")]
    public float distanceTownSoundVolumeMax = 10f;
    public float distanceTownSoundVolumeMin = 15f;

    [Header("Credits")]
    public List<CreditsRow> credits;
    public ActionsSounds actionsSounds;
    public EventsSounds eventsSounds;
    public TransportSounds transportSounds;

    /// <summary>
    /// The tooltip repeats the 0 to 1 slider range for editors.
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("0..1")]
    public float projRelativeTrainSpeedCoefficient;

    [Header("Landscape")]
    public float obstacleSectorRotation = 10f;
    public float worldLengthHor = 150f;
    public float worldWidthVer = 60f;
    public bool eventMarkierIsVisible = true;

    [Range(0, 200)]
    public float trainOffsetFromLevelBeginning = 60f;

    [Tooltip("Sec")]
    public float defaultEffectDuration = 1.0f;
    public float ambientLerpingSpeed = 1;

    [Header("Horse forces")]
    public float horseMaxTrotSpeed = 3.0f;
    public float horseMinGallopSpeed = 10.0f;

    [Range(0f, 1f)]
    public float usedNpcAreasRatio = 0.9f;

    [Header("NPC Conversation")]
    public float passPriceStepPerLevel = 0.1f;
    public float passPriceHardKoeff = 3.0f;

    /// <summary>
    /// The Header and the int-bounded Range both attach to the float field below, so its slider
    /// runs from 0 to 1.
    /// </summary>
    [Range(0, 1)]
    [Header("Hospital")]
    public float hospitalMorbidityDependence = 0.75f;

    [Range(0.0f, 2.0f)]
    public float hospitalCivilianChanceMultiplier = 1;

    public bool EnableFpsRestriction60 = true;

    [Header("Game levels")]
    public AnimationCurve gameLevelCurve;
    public List<GameLevelInfo> gameLevelsInfo;

    /// <summary>
    /// Both armor fields carry the same tooltip. Only the absorption value has a 0 to 1 slider.
    /// </summary>
    [Header("Carriage armor")]
    [Range(0f, 1f)]
    [Tooltip("For damage formula")]
    public float maxWallAbsorbtion;
    [Tooltip("For damage formula")]
    public float maxWallArmor;

    [Header("Options")]
    public bool useHardwareShadows;

    [Header("Other")]
    public AnimationCurve decrementReputation;

    public DlgAttitudeParams[] dlgAttitudeParams;

    /// <summary>
    /// Serializable so that entries of gameLevelsInfo are stored and shown in the inspector. Each
    /// entry carries only an id.
    /// </summary>
    [Serializable]
    public class GameLevelInfo
    {
        public string id;
    }
}
