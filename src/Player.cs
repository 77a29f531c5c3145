/*
 * Holds the player's money, score, difficulty settings and score records, and assembles full save
 * games. SaveProgress gathers save data from the game's managers into one SaveGameData and either
 * writes it at once or queues it as a SaveGameAsync job. WaitBeforeSave starts the head job,
 * CheckSaveJob advances it, and FinishAsyncSaving removes a finished job and starts the next.
 * Money gains raise the score through ChangeMoney and AddScore, which can in turn feed GameLevel.
 * Load rebuilds state from a SaveGameData, and GetSaveData produces the player's part of one.
 */
using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class Player
{
    private float _money;

    /// <summary>
    /// Accumulated score already scaled by _difficulty; only AddScore raises it.
    /// </summary>
    private long _score;

    /// <summary>
    /// Next carriage UID to hand out; restored from SaveGameData itself rather than from Data.
    /// </summary>
    private int _lastCarriageUID;

    /// <summary>
    /// Item id of the hero chest, -1 meaning no chest.
    /// </summary>
    public int chestItemId = -1;

    private EHardcoreOptions _difficultyFlags;
    /// <summary>
    /// Score multiplier; Load sets it to 1 plus the koeff of each chosen difficulty option.
    /// </summary>
    private float _difficulty = 1;
    /// <summary>
    /// Bounds that Difficulty01 uses to place _difficulty on a 0..1 scale; saved and loaded with
    /// the player.
    /// </summary>
    private float _minDifficulty;
    private float _maxDifficulty;
    private List<Difficulty> _difficulties = new List<Difficulty>();

    private List<ScoreBoard> _scoreRecords;

    public List<int> questItems;

    /// <summary>
    /// The DLC_1 references are built here from the context, so they exist before any Load.
    /// </summary>
    public Player()
    {
        SpecialModifiersContext context = SpecialModifiers.Context;
        DLC_1_AdventureStarted = new FeatureRef(context.DLC_1_AdventureStarted_Feature);
        DLC_1_TotalProgressCounter = new QuestCounterRef(context.DLC_1_TotalProgressCounter);
    }

    #region Saving

    /// <summary>
    /// Pending async saves, head first; every access to it goes through _queueLock.
    /// </summary>
    private Queue<SaveGameAsync> _saveJobs = new Queue<SaveGameAsync>();
    private object _queueLock = new object();
    public void SaveProgress(SaveGameProvider.Slot slot, bool immediate, string userInfo = null, bool actionScene = false)
    {
        // When async saving is not allowed, only quick saves may still be queued; every other slot
        // is written at once.
        if (!Game.AllowAsyncSave && slot.type != ESaveType.Quick)
        {
            immediate = true;
        }

        int svnRevision = GameHelper.SvnRevision;
        Game game = Game.Instance;
        SaveGameData data = new SaveGameData();

        data.isSandBox = game.IsSandBox;
        data.gameProgress = game.GameProgress;
        data.isTrainiumEdition = game.IsTrainiumEdition;
        data.needDLC1 = game.NeedDLC1;

        data.saveDataVersion = game.SaveDataVersion;
        data.lastCarriageUID = _lastCarriageUID;
        data.gameName = game.gameName;
        data.gameGuid = game.gameGuid;

        data.saveDataVersion = svnRevision;
        data.screen = new Texture2DSerialized(GameHelper.GetScreenShot());
        data.screen.name = "BT." + svnRevision;

        data.timeLineData        = Game.timeLine.GetSaveData();
        data.playerData          = GetSaveData();
        // A caller-supplied caption replaces the station caption in this save only.
        if (userInfo != null)
        {
            data.playerData.stationCaption = userInfo;
        }
        data.economyManagerData  = Game.economyManager.GetSaveData();
        data.itemManagerData     = Game.itemManager.GetSaveData();
        data.statisticData       = Game.statisticManager.GetSaveData();
        data.stationDepoManagerData = Game.stationDepoManager.GetSaveData();
        data.easterEggManagerData = Game.easterEggManager.GetSaveData();

        // Traders whose person has a live character controller get their pool location updated
        // against Station.Instance before the person pool is saved below, so that save carries it.
        if (Singleton<CharacterManager>.instance != null && Station.Instance != null)
        {
            List<Character> traders = Singleton<CharacterManager>.instance.Entities();
            foreach (Character ce in traders)
            {
                Person pers = Game.personPool.PersonById(ce.UID);
                if (pers != null && pers.characterController != null)
                    Game.personPool.UpdateLocation(ce, Station.Instance);
            }
        }

        data.personPoolData      = Game.personPool.Save();
        data.questManagerData    = Game.questManager.Save();
        data.wmNodeManagerData   = Game.wmNodeManager.GetSaveData();
        data.organizationManagerData = Game.orgManager.GetSaveData();
        data.train                   = Train.userTrain.GetTrainContext();
        data.wmNpcManagerData        = Game.wmNpcManager.GetSaveData();
        data.historyEventManagerData = Game.historyEventManager.GetSaveData();
        data.randomData              = Game.random.Save();
        data.mailManagerData         = Game.mailManager.GetSaveData();
        data.geventManagerData       = Game.geventManager.GetSaveData();
        data.featureManagerData      = Game.featureManager.GetSaveData();
        data.conversationManagerData = Game.conversationManager.GetSaveData();
        data.gameLevelData           = Game.gameLevel.GetSaveData();
        data.wmShipManagerData       = Game.wmShipManager.GetSaveData();
        data.nuManagerData           = Game.nuManager.GetSaveData();
        data.tutorialData            = TutorialManager.Instance.GetSaveData();
        data.announcementManagerData = Game.announcementManager.GetSaveData();
        data.easterEggManagerData    = Game.easterEggManager.GetSaveData();

        if (Singleton<LevelStartupDataHolder>.instance != null)
        {
            data.levelStartupData = Singleton<LevelStartupDataHolder>.instance.GetSaveData();
        }

        // Action-scene saves record this fixed scene name instead of the last station scene.
        if (actionScene)
        {
            data.playerData.sceneName = "MainActionScene";
        }

        // Immediate saves are written synchronously. Queued saves start through a coroutine on the
        // game holder, and jobs behind the head wait until FinishAsyncSaving starts them.
        if (immediate)
        {
            SaveGameProvider.SaveSlot(slot, data);
        }
        else
        {
            lock (_queueLock)
            {
                _saveJobs.Enqueue(new SaveGameAsync(slot, data));
            }
            Game.Instance.Holder.StartCoroutine(WaitBeforeSave());
        }
        
    }

    /// <summary>
    /// Looks at the head job in a single pass. If the job is already running it waits one frame, it
    /// starts the job when that job has neither started nor finished, and then the coroutine ends.
    /// </summary>
    private IEnumerator WaitBeforeSave()
    {
        lock (_queueLock)
        {
            while (_saveJobs.Count > 0)
            {
                SaveGameAsync usingSave = _saveJobs.Peek();

                if (usingSave.IsRunning && !usingSave.IsDone)
                    yield return null;

                if (!usingSave.IsRunning && !usingSave.IsDone)
                    usingSave.Start();

                break;
            }
        }  
        
    }

    /// <summary>
    /// True while a head job exists and has not finished; a finished job stays at the head until
    /// FinishAsyncSaving removes it.
    /// </summary>
    public bool IsAsyncSaving
    {
        get
        {
            lock (_queueLock)
            {
                if (_saveJobs.Count == 0)
                    return false;

                SaveGameAsync saveJob = _saveJobs.Peek();
                return saveJob != null && !saveJob.IsDone;
            }
        }
    }

    /// <summary>
    /// Expects a non-empty queue whose head is done, since Queue.Peek throws on an empty queue and
    /// an unfinished head only logs an error. On success the head is dequeued and the next job, if
    /// idle, is started, so queued saves run one after another.
    /// </summary>
    public void FinishAsyncSaving()
    {
        lock (_queueLock)
        {
            SaveGameAsync saveJob = _saveJobs.Peek();
            if (saveJob != null && saveJob.IsDone)
            {
                _saveJobs.Dequeue();

                if (_saveJobs.Count > 0)
                {
                    SaveGameAsync nextSaveJob = _saveJobs.Peek();
                    if (!nextSaveJob.IsRunning && !nextSaveJob.IsDone)
                        nextSaveJob.Start();
                }
            }
            else
            {
                Debug.LogError("Invalid FinishAsyncSaving() call!");
            }
        }
    }

    /// <summary>
    /// Advances only the head job; later jobs stay idle until they reach the head.
    /// </summary>
    public void CheckSaveJob()
    {
        lock (_queueLock)
        {
            if (_saveJobs.Count > 0)
            {
                SaveGameAsync saveJob = _saveJobs.Peek();
                saveJob.Update();
            }
        }
    }

    #endregion

    #region Heroes

    public Chest HeroChest
    {
        get 
        {
            // Null when no chest id is set or the item with that id is not a Chest.
            Chest retChest = (chestItemId != -1 ? Game.itemManager.ItemById(chestItemId) as Chest : null);
            return retChest;
        }
    }

    #endregion

    #region Level

    public int Level
    {
        get
        {
            return GameLevel.CurrentLevel;
        }
    }

    #endregion

    #region Difficult

    /// <summary>
    /// Builds a new Difficulties from the current list and values on every read.
    /// </summary>
    public Difficulties Difficulties
    {
        get
        {
            return new Difficulties(_difficulties, _difficulty, _minDifficulty, _maxDifficulty);
        }
    }

    #endregion

    #region Money

    public float Money
    {
        get
        {
            return _money;
        }
    }

    public int MoneyInt
    {
        get
        {
            // Unity's RoundToInt rounds halves to the even neighbour, so 2.5 gives 2 and 3.5 gives
            // 4.
            return Mathf.RoundToInt(_money);
        }
    }

    /// <summary>
    /// Zero amounts return before any statistic, fee or UI update. Positive amounts also raise the
    /// total-money statistic, the score and the earn-money stat.
    /// </summary>
    public void ChangeMoney(float amount, EPayment type = EPayment.None, bool changeStatistic = true, bool notify = false, bool playSFX = false, bool updatePanels = false)
    {
        if (MathHelper.IsZero(amount))
            return;

        if (amount > 0)
        {
            Game.statisticManager.IncrementTotalMoney(amount);
        }
        _money += amount;
        // Floors the balance at zero, so 30 minus 50 leaves 0 rather than a debt.
        _money = Mathf.Clamp(_money, 0, _money);

        if (amount > 0)
        {
            // Score gain is the received amount times playerScoreFromMoney, before AddScore
            // applies the difficulty.
            AddScore(amount * SpecialModifiers.Context.playerScoreFromMoney);
        }

        if (changeStatistic)
            Game.economyManager.UpdateStatistic(amount, type);

        // Fee payments skip the fee manager update; every other change triggers it.
        if (type != EPayment.Fee)
        {
            Game.economyManager.feeManager.Update();
        }

        if (notify && UIManager.IsAlive)
        {
            string msg = (amount > 0 ? "Received {money}".Localize(ELCategory.Quest) : "Lost {money}".Localize(ELCategory.Quest));
            msg = msg.Replace("{money}", UIHelper.MoneyToString(amount, true).SetColor(UIHelper.ClrHighlight));
            UIManager.instance.InfoPanel.AddText(msg, false);
        }

        if (playSFX && Game.soundManager != null)
            Game.soundManager.Play(ESoundUI.Purchase);

        if (updatePanels && UIManager.IsAlive)
            UIManager.instance.PanelTop.UpdateInfo();

        if (amount > 0)
            SALManager.IncrementStat(EStat.EARN_X_MONEY, (int)amount);

        // Checked against the balance after each non-zero change, so one large gain can unlock
        // several cash achievements at once.
        if (Money >= 10000)
            SALManager.UnlockAchievement(EAchievement.ECONOMY_CASH_10K);
        if (Money >= 25000)
            SALManager.UnlockAchievement(EAchievement.ECONOMY_CASH_25K);
        if (Money >= 50000)
            SALManager.UnlockAchievement(EAchievement.ECONOMY_CASH_50K);
    }

    #endregion

    #region Score

    /// <summary>
    /// Linear search by id; returns the first match or null.
    /// </summary>
    public ScoreBoard ScoreRecord(string id)
    {
        foreach (ScoreBoard board in _scoreRecords)
        {
            if (board.id == id)
                return board;
        }
        return null;
    }

    /// <summary>
    /// Duplicate ids are rejected with an error and a null result. The stored record is a copy of
    /// sb stamped with the current score, so the caller's object is not kept.
    /// </summary>
    public ScoreBoard AddScoreRecord(ScoreBoard sb)
    {
        ScoreBoard board = ScoreRecord(sb.id);
        if (board != null)
        {
            Debug.LogError("Invalid score record id to add: " + sb.id);
            return null;
        }
        ScoreBoard sbNew = new ScoreBoard(sb);
        sbNew.score = Score;
        _scoreRecords.Add(sbNew);
        return sbNew;
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<ScoreBoard> ScoreRecords
    {
        get
        {
            return _scoreRecords;
        }
    }

    public long Score
    {
        get{return _score;}
    }

    /// <summary>
    /// Non-positive amounts, and games where the listed cheats are recorded, add nothing. The
    /// player score gets the amount times _difficulty, rounded, while GameLevel gets the unscaled
    /// amount truncated: 10.4 at difficulty 1.5 adds 16 here and 10 there.
    /// </summary>
    public void AddScore(float amount)
    {
        if (amount <= 0)
            return;

        if (Game.statisticManager.HasCheat(ECheatType.Money | ECheatType.Teleport | ECheatType.Shares))
            return;

        _score += Mathf.RoundToInt(amount * _difficulty);

        if (SpecialModifiersDebugFlags.Context.enableLevelByScore)
            Game.gameLevel.AddScore((int)amount);
    }

    #endregion

    #region Difficult

    public EHardcoreOptions DifficultyFlags
    {
        get
        {
            return _difficultyFlags;
        }
    }

    public float Difficulty
    {
        get
        {
            return _difficulty;
        }
    }

    /// <summary>
    /// Places _difficulty between the bounds, so min 0.2, max 2.5 and difficulty 1.35 give 0.5.
    /// Equal bounds return 0.33. The result is not clamped, so a difficulty outside the bounds
    /// falls outside 0..1.
    /// </summary>
    public float Difficulty01
    {
        get
        {
            if (MathHelper.AreFloatsEqual(_maxDifficulty, _minDifficulty))
            {
                return 0.33f;
            }
            else
            {
                return (_difficulty - _minDifficulty) / (_maxDifficulty - _minDifficulty);
            }
        }
    }

    /// <summary>
    /// Returns the value of the first matching option, or 0 with a warning when that option was not
    /// chosen.
    /// </summary>
    public float DifficultyValue(EHardcoreOptions flag)
    {
        foreach (Difficulty difficult in _difficulties)
        {
            if (difficult.flag == flag)
                return difficult.value;
        }

        Debug.LogWarning("Difficulty option not found: " + flag);
        return 0;
    }

    #endregion

    #region Modifiers

    /// <summary>
    /// Taken from the character manager when one exists, otherwise the configured default; clamped
    /// to 0..1 either way, as is AmortizationPenalty below.
    /// </summary>
    public float SkillTradeModifier
    {
        get
        {
            float modifier = (Singleton<CharacterManager>.instance != null ? Singleton<CharacterManager>.instance.GetTradeSkillModifier() : SpecialModifiersEconomy.Context.defaultCharacterMinTradeSkillModifier);
            return Mathf.Clamp01(modifier);
        }
    }

    public float AmortizationPenalty
    {
        get
        {
            float modifier = (Singleton<CharacterManager>.instance != null ? Singleton<CharacterManager>.instance.GetAmortizationPenalty() : SpecialModifiersEconomy.Context.amortizationPenalty);
            return Mathf.Clamp01(modifier);
        }
    }

    /// <summary>
    /// 1 when no character manager exists; otherwise the manager's coefficient, which is not
    /// clamped.
    /// </summary>
    public float LootAmountMultiplier
    {
        get
        {
            float modifier = 1f;
            if (Singleton<CharacterManager>.instance != null)
            {
                modifier = Singleton<CharacterManager>.instance.GetLootAmountCoefficient();
            }
            
            return modifier;
        }
    }
    #endregion

    #region DLC_1

    public FeatureRef DLC_1_AdventureStarted { get; private set; }

    public QuestCounterRef DLC_1_TotalProgressCounter { get; private set; }

    #endregion

    #region Scene logic

    /// <summary>
    /// Goods go to that town's warehouse grid, and the last argument is true only outside the world
    /// map while standing in that town. The quantity is passed by reference, but the value left in
    /// it is discarded.
    /// </summary>
    public IEnumerable<int> AddGoodsToPlayerPlatformInTown(EEconomyGoodsType goodsType, int quantity, int townId)
    {
        return Game.itemManager.AddEconomyItemsToGrid(goodsType, ref quantity, TownWarehouseId(townId), !Game.IsWorldMap && CurrentNodeId == townId);
    }

    /// <summary>
    /// In a town the goods target the warehouse grid, elsewhere grid -1, and on the world map they
    /// are created with shouldBeAdded false. Each created economy item gets boughtPrice, and the
    /// train mass is invalidated because the cargo changed.
    /// </summary>
    public List<int> AddGoods(EEconomyGoodsType goodsType, int quantity, float boughtPrice = 0, bool warnAboutPlatform = true)
    {
        bool atTown = Game.wmNodeManager.TownIds.Contains(CurrentNodeId);
        int gridId = (atTown ? ItemManager.WarehouseGridId : -1);
        bool shouldBeAdded = !Game.IsWorldMap;
        List<int> retVal = Game.itemManager.AddEconomyItems(goodsType, quantity, gridId, true, shouldBeAdded);

        foreach (int id in retVal)
        {
            EconomyItem item = Game.itemManager.ItemById(id) as EconomyItem;
            if (item != null)
            {
                item.boughtPrice = boughtPrice;
            }
        }
        if (Train.userTrain != null)
            Train.userTrain.InvalidateMass();

        if (retVal.Count > 0 && warnAboutPlatform && UIManager.IsAlive)
        {
            // Counts created items that did not land in a carriage grid: 3 such items give a
            // message with the quantity 3 and the plural piece word, while 1 item gets the
            // singular word.
            int warnCounter = 0;
            foreach (int id in retVal)
            {
                IGridableItem item = (Game.itemManager.ItemById(id) as IGridableItem);
                if (item != null && !ItemManager.IsCarriageGrid(item.GridId))
                {
                    warnCounter++;
                }
            }

            if (warnCounter > 0)
            {
                // warn user about
                EconomyItemContext context = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);

                string mess = "There is not enough space in the train.".Localize(ELCategory.GameLogic);
                mess += "\n" + "{goodsQuantity} {goodsName} {goodsPieces} moved to station platform.".Localize(ELCategory.GameLogic);
                mess = mess.Replace("{goodsQuantity}", warnCounter.ToString().SetColor(UIHelper.ClrHighlight));
                mess = mess.Replace("{goodsName}", (context.name.Localize(ELCategory.Items)).SetColor(UIHelper.ClrHighlight));
                mess = mess.Replace("{goodsPieces}", (warnCounter > 1 ?
                    context.piecesWord.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) :
                    context.pieceWord.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight)));

                UIManager.messagePool.AddMessage(
                    "Attention".Localize(ELCategory.GameLogic),
                    mess,
                    "Continue".Localize(ELCategory.GameLogic)
                );
            }
        }
        
        return retVal;
    }

    /// <summary>
    /// Train mass and the top panel refresh on every call. The info text is built from the
    /// requested quantity and appears only when at least one item was removed.
    /// </summary>
    public void DeleteGoods(EEconomyGoodsType goodsType, int quantity, bool fromTrainOnly = false, bool notify = true)
    {
        int counter = Game.itemManager.RemoveEconomyItems(goodsType, quantity, fromTrainOnly);
        if (Train.userTrain != null)
            Train.userTrain.InvalidateMass();

        if (UIManager.IsAlive)
        {
            UIManager.instance.PanelTop.UpdateInfo();
        }

        if (notify && UIManager.IsAlive && counter > 0)
        {
            // info panel
            QuestAction action = QuestAction.GoodsAction(goodsType, -quantity, 0);
            string msg = action.Text();
            UIManager.instance.InfoPanel.AddText(msg, true);
        }
    }

    /// <summary>
    /// The unit price is floored at 1 before multiplying, so a 0.4 price for 3 items counts as 3.
    /// </summary>
    public bool CanBuy(IPriceProvider shop, ITradeable tradeableEntity, int quantity = 1)
    {
        float priceOfItem = shop.BuyPrice(tradeableEntity, quantity);
        priceOfItem = Mathf.Clamp(priceOfItem, 1, priceOfItem);
        float price = priceOfItem * quantity;
        return Money >= price;
    }

    public bool Buy(IPriceProvider shop, ITradeable tradeableEntity, EPayment paymentType = EPayment.None, int quantity = 1)
    {
        if (CanBuy(shop, tradeableEntity, quantity))
        {
            // Same price formula as CanBuy; trade experience is granted on the price before the
            // money is deducted.
            float priceOfItem = shop.BuyPrice(tradeableEntity, quantity);
            priceOfItem = Mathf.Clamp(priceOfItem, 1, priceOfItem);
            float price = priceOfItem * quantity;
            _gainTradeExperience(price);
            ChangeMoney(-price, paymentType);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sell prices are not floored; a total of zero or less refuses the sale and changes nothing.
    /// </summary>
    public bool Sell(IPriceProvider shop, ITradeable tradeableEntity, EPayment paymentType = EPayment.None, int quantity = 1)
    {
        float piceOfItem = shop.SellPrice(tradeableEntity, quantity);
        float price = (piceOfItem * quantity);
        if (price <= 0f)
            return false;
        _gainTradeExperience(price);
        ChangeMoney(price, paymentType);
        return true;
    }

    /// <summary>
    /// Total experience is the price times tradeSkillExperiencePerDollar, split evenly among
    /// traders: 200 money at 0.01 gives 2, or 0.5 each for four traders. Nothing happens without a
    /// character manager or with no traders.
    /// </summary>
    void _gainTradeExperience(float moneyAmount)
    {
        if (Singleton<CharacterManager>.instance != null)
        {
            float value = moneyAmount * SpecialModifiersSkills.Context.tradeSkillExperiencePerDollar;
            List<Character> traders = Singleton<CharacterManager>.instance.GetTraders();
            for (int i = 0; i < traders.Count; i++)
            {
                Character character = traders[i];
                character.GainExperience(value / traders.Count, ESkillKind.Trade);
            }
        }
    }

    #endregion

    #region Train

    /// <summary>
    /// Returns the current counter and then increments it, so the first call after Load returns the
    /// saved value.
    /// </summary>
    public int GetNextCarriageUID()
    {
        return _lastCarriageUID++;
    }

    #endregion

    #region Nodes

    public int CurrentNodeId
    {
        get { return Game.wmNodeManager.CurrentNodeId; }
        set { Game.wmNodeManager.CurrentNodeId = value; }
    }

    public WorldMapTown CurrentTown
    {
        get { return Game.wmNodeManager.CurrentTown; }
    }

    public string CurrentTownName
    {
        get
        {
            return WorldMap.TownNameById(CurrentNodeId);
        }
    }

    public float CurrentTownAttitude
    {
        get
        {
            WorldMapTown town = CurrentTown;
            return town != null ? town.government.Attitude() : 0;
        }
    }

    public int CurrentTownWarehouseId
    {
        get
        {
            return TownWarehouseId(CurrentNodeId);
        }
    }

    /// <summary>
    /// Maps a town id to a negative grid id: town 5 gives -1005.
    /// </summary>
    public static int TownWarehouseId(int townId)
    {
        return -(townId + 1000);
    }

    /// <summary>
    /// Only ids that resolve to a town name are accepted; any other id logs and returns without
    /// changes. The current node is set and the route cleared before the chosen scene, either the
    /// town or the world map, loads.
    /// </summary>
    public void Teleport(int nodeId, bool enterTown = true)
    {
        string townName = WorldMap.TownNameById(nodeId);
        if (townName == null)
        {
            Debug.Log("Teleport: Invalid node Id " + nodeId + " - not a town Id");
            return;
        }
        CurrentNodeId = nodeId;
        string nextSceneName = (enterTown ? townName : SpecialModifiers.Context.WorldMapSceneName);
        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            WorldMapSwitcher.Instance.Clear();
        }
        Game.wmNodeManager.Route = new RouteSaveData();
        NUScreenLoader.LoadScene(nextSceneName);
    }

    #endregion

    /// <summary>
    /// Story games use the story start money. Sandbox games use the sandbox value unless a
    /// StartMoney option is present, in which case the last such option's value wins.
    /// </summary>
    public static float GetStartMoney(Difficulties difficulties = null)
    {
        SpecialModifiersContext context = SpecialModifiers.Context;
        float result = 0;
        if (Options.SandBox)
        {
            result = context.playerStartMoneySandBox;
            if (difficulties != null)
            {
                foreach (Difficulty d in difficulties.list)
                {
                    if (d.flag == EHardcoreOptions.StartMoney)
                    {
                        result = d.value;
                    }
                }
            }
        }
        else
        {
            result = context.playerStartMoneyStoryLine;
        }
        return result;
    }

    /// <summary>
    /// Money starts equal to the start money, and the start scene name also serves as the station
    /// caption and as the name looked up for the starting node.
    /// </summary>
    public static Data GetInitData(Difficulties difficulties)
    {
        Data data = new Data();
        data.startMoney = GetStartMoney(difficulties);
        data.money = data.startMoney;
        data.sceneName = SpecialModifiers.Context.startSceneName;
        data.stationCaption = data.sceneName;
        data.currentNodeId = WorldMap.TownIdByName(data.sceneName);
        data.difficulties = (difficulties == null ? new List<Difficulty>() : new List<Difficulty>(difficulties.list));
        // Without difficulties the bounds fall back to 0.2 to 2.5, as for older saves.
        data.minDifficulty = (difficulties == null ? 0.2f : difficulties.minKoeff);
        data.maxDifficulty = (difficulties == null ? 2.5f : difficulties.maxKoeff);
        data.scoreRecords = new List<ScoreBoard>();
        return data;
    }

    /// <summary>
    /// Difficulty bounds fall back to 0.2 and 2.5 only when the saved list is null. _difficulty is
    /// 1 plus each option's koeff and the flags are OR'd together, so options with koeff 0.3 and
    /// 0.2 give 1.5. New lists are built, so later changes do not reach the save data.
    /// </summary>
    public void Load(SaveGameData saveData)
    {
        Data data = saveData.playerData;
        _money = data.money;
        _score = data.score; 
        _lastCarriageUID = saveData.lastCarriageUID;
        _difficulties = (data.difficulties == null? new List<Difficulty>() : new List<Difficulty>(data.difficulties));
        _minDifficulty = (data.difficulties == null ? 0.2f : data.minDifficulty);
        _maxDifficulty = (data.difficulties == null ? 2.5f : data.maxDifficulty);
        _difficulty = 1f;
        _difficultyFlags = 0;
        foreach(Difficulty diff in _difficulties)
        {
            _difficultyFlags |= diff.flag;
            _difficulty += diff.koeff;
        }
        _scoreRecords = (data.scoreRecords == null ? new List<ScoreBoard>() : new List<ScoreBoard>(data.scoreRecords));
    }

    /// <summary>
    /// Location fields come from the node manager rather than from this object; the difficulty and
    /// score record lists are copied into new lists.
    /// </summary>
    public Data GetSaveData()
    {
        Data data = new Data();
        data.money               = _money;
        data.score               = _score;
        data.difficulties        = new List<Difficulty>(_difficulties);
        data.minDifficulty       = _minDifficulty;
        data.maxDifficulty       = _maxDifficulty;
        data.currentNodeId       = Game.wmNodeManager.CurrentNodeId;
        data.sceneName           = Game.wmNodeManager.LastVisitedStationSceneName;
        data.stationCaption      = Game.wmNodeManager.CurrentStationCaption;
        data.scoreRecords        = new List<ScoreBoard>(_scoreRecords);
        return data;
    }

    /// <summary>
    /// Serialised player part of a save; only GetInitData sets startMoney.
    /// </summary>
    [Serializable]
    public class Data
    {
        public float money;
        public long score;
        public int currentNodeId;
        public string sceneName;
        public string stationCaption;
        public List<Difficulty> difficulties;
        public float minDifficulty;
        public float maxDifficulty;
        public float startMoney;
        public List<ScoreBoard> scoreRecords;
    }

}
