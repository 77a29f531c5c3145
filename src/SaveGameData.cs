/*
 * Serializable root of a saved game. It holds identity and mode flags, the carriage UID counter,
 * the train context, and one nested Data block per game manager. The type of each block is
 * declared by its manager. Init prepares a fresh game by creating the player and train data and
 * seeding the UID counter. The manager blocks stay null until they are assigned.
 */
using System;
using UnityEngine;

[Serializable]
public class SaveGameData {
    public bool isTrainiumEdition;
    public int saveDataVersion;
    public Texture2DSerialized screen;
    // player props
    public Player.Data playerData;
    public GameTimeLine.Data timeLineData;

    public bool isSandBox;
    public EGameProgress gameProgress;
    public string gameName;
    public string gameGuid;
    public bool needDLC1;
    public int lastCarriageUID;

    // Train context
    public TrainContext train;
    
    public ItemManager.Data itemManagerData;
    public QuestManagerData questManagerData;
    public PersonPoolData personPoolData;
    public EconomyManager.Data economyManagerData;
    public OrganizationManager.Data organizationManagerData;
    public WMNpcManager.Data wmNpcManagerData;
    public HistoryEventManager.Data historyEventManagerData;
    public WMNodeManager.Data wmNodeManagerData;
    public Rnd.Data randomData;
    public MailManager.Data mailManagerData;
    public GEventManager.Data geventManagerData;
    public FeatureManager.Data featureManagerData;
    public ConversationManager.Data conversationManagerData;
    public GameLevel.Data gameLevelData;
    public WMShipManager.Data wmShipManagerData;
    public NUManager.Data nuManagerData;
    public TutorialManager.Data tutorialData;
    public LevelStartupDataHolder.Data levelStartupData;
    public StatisticManager.Data statisticData;
    public AnnouncementManager.Data announcementManagerData;
    public StationDepoManager.Data stationDepoManagerData;
    public EasterEggManager.Data easterEggManagerData;


    /// <summary>
    /// Starts a new game's data with empty player data, an empty train and a carriage UID counter
    /// beginning at 1000.
    /// </summary>
    public void Init() {
        playerData = new Player.Data();
        train = new TrainContext();

        lastCarriageUID = 1000;
    }
}
