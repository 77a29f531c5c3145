/*
 * Manages save files on disk: it scans the save folder into slots grouped by game id, allocates
 * and frees numbered slot files per save type, and writes or reads whole save data through
 * JsonSerializer, while reading only a cheap header summary for listings. UpdateSlots builds the
 * shared _slotMap and _slotUsage state once, or again when forced; the slot methods either call it
 * first or refuse to run until it has. CheckSaves walks the scanned slots, applies version updates
 * taken from a resource prefab and rewrites the upgraded files. CreateInitialDataFromPrefab is a
 * coroutine that assembles a new game's save data over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

public class SaveGameProvider
{
    /// <summary>
    /// Resources path of the prefab whose UpdatesHolder lists the save upgrade functions that
    /// CheckSaves runs.
    /// </summary>
    private const string UpdateHolderPath = "Database/Updates/UpdatesDataBase";

    
    private const string FileCurrent     = "SaveGame{slot}.dat";
    private const string FileQuick       = "QuickSaveGame.dat";
    
    private const string JSONFileCurrent = "SaveData{slot}.dat";
    private const string JSONFileQuick   = "QuickSaveData.dat";
    private const string JSONFileDebug   = "DebugSaveData.dat";

    /// <summary>
    /// Starting train prefabs; CreateInitialDataFromPrefab picks one of the four by the sandbox
    /// option and the TE flag.
    /// </summary>
    private const string InitTrainPrefabPath    = "Database/System/Trains/Test/00_Train_DeWitt_Clinton";
    private const string InitTeTrainPrefabPath  = "Database/System/Trains/Test/01_Train_Tom_Thump_TE";
    
    private const string InitSandboxTrain       = "Database/System/Trains/Test/02_Train_SandBox";
    private const string InitSandboxTrainTE     = "Database/System/Trains/Test/03_Train_SandBox_TE";

    /// <summary>
    /// Path pieces for CheckAndChangePath: when the data path contains Checker and Exchangable, the
    /// Exchangable segment is replaced with Change.
    /// </summary>
    private const string Checker    = "AppData";
    private const string Exchangable = "LocalLow";
    private const string Change     = "Local";
    
    /// <summary>
    /// Holds the rewritten folder once a rewrite has happened; it stays empty when no rewrite
    /// applies, so the check is repeated on later calls.
    /// </summary>
    static string _cachedPath;
    static string persistentDataPath = Application.persistentDataPath;
    static bool _drawDebug = false;

    /// <summary>
    /// Timestamps of the last SaveSlot call per save type, set by UpdateDebugTime; saves of other
    /// types leave all four unchanged.
    /// </summary>
    public static DateTime currentSaveTime { get; private set; }
    public static DateTime quickSaveTime { get; private set; }
    public static DateTime menuSaveTime { get; private set; }
    public static DateTime userSaveTime { get; private set; }
    /// <summary>
    /// Path of the last successful SaveInternal, or a status text when that save failed.
    /// </summary>
    public static string LastSavePath { get; private set; }

    /// <summary>
    /// Orders updates by ascending version; a null entry compares equal to anything, so sorting
    /// never reads its version.
    /// </summary>
    private static int VersionComparator(BaseUpdateFunction lhs, BaseUpdateFunction rhs)
    {
        if ((lhs == null) || (rhs == null)) return 0;
        if (lhs.version < rhs.version) return -1;
        if (lhs.version > rhs.version) return 1;
        return 0;
    }
    
    /// <summary>
    /// Upgrades every scanned save that an update reports as applicable and returns one message per
    /// update that wants to show one, however many saves it touched. Returns null when the update
    /// prefab is missing, and an empty list when no message is needed.
    /// </summary>
    public static List<Message> CheckSaves()
    {
        GameObject go = (GameObject)Resources.Load(UpdateHolderPath, typeof(GameObject));
        if (go == null) return null;

        List<BaseUpdateFunction> updates = go.GetComponent<UpdatesHolder>().updates;
        // Ascending order makes the updates run in version order for each save.
        updates.Sort(VersionComparator);

        HashSet<BaseUpdateFunction> showedMessageUpdates = new HashSet<BaseUpdateFunction>();
        List<Message> messages = new List<Message>();

        var allShots = Slots();
        foreach (var kvp in allShots)
        {
            foreach (var slot in kvp.Value)
            {
                var simpleData = slot.ssd;
                
                // Slots whose header could not be read have no summary and are skipped.
                if (simpleData == null) continue;
            
                for (int j = 0, len = updates.Count; j < len; j++)
                    if ((updates[j] != null) && updates[j].CanBeAppliedFor(simpleData))
                    {
                        // Each applicable update does its own full load, apply, version stamp and
                        // save, so a save needing several updates is read and written once per
                        // update.
                        SaveGameData loadData = LoadInternal(slot.Path);
                        updates[j].Apply(loadData);
                        // The stamped version is that of the update just applied, so after the
                        // loop the file records the last one applied.
                        loadData.saveDataVersion = updates[j].version;
                        if ((updates[j].updateMessage.showMessage) && !showedMessageUpdates.Contains(updates[j]))
                        {
                            Message mess = new Message
                            {
                                caption = updates[j].updateMessage.caption.Localize(),
                                header = updates[j].updateMessage.header.Localize(),
                                text = updates[j].updateMessage.text,
                                buttonYesText = updates[j].updateMessage.buttonYesText.Localize()
                            };
                            // The set keeps each update's message to at most one entry across all
                            // slots.
                            showedMessageUpdates.Add(updates[j]);
                            messages.Add(mess);
                        }
                        SaveInternal(loadData, slot.Path);
                        // The summary is rebuilt from the upgraded data, but the game id is
                        // carried over from the old summary, keeping it in line with the _slotMap
                        // key the slot sits under.
                        slot.ssd = new SimpleSaveData(loadData) { gameGuid = simpleData.gameGuid };
                    } //if
            }
        }
        
        return messages;
    }

    /// <summary>
    /// Frees the Current slot of the running game, which also deletes its file, and clears
    /// HasBeenPlayed; the flag is cleared even when no slot exists.
    /// </summary>
    public static void DeleteAutoSaveSlot()
    {
        var slot = FindSlot(Game.Instance.gameGuid, ESaveType.Current);
        if(slot != null)
        {
            FreeSlot(slot);
        }
        Options.HasBeenPlayed = false;
    }    
    
    /// <summary>
    /// Same as DeleteAutoSaveSlot, but for the MenuAndCrash slot.
    /// </summary>
    public static void DeleteMenuSaveSlot()
    {
        var slot = FindSlot(Game.Instance.gameGuid, ESaveType.MenuAndCrash);
        if(slot != null)
        {
            FreeSlot(slot);
        }
        Options.HasBeenPlayed = false;
    }
    

    /// <summary>
    /// Any failure while deleting is only logged, so callers never get an exception from here.
    /// </summary>
    static void DeleteIfExists(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Could not delete file " + path);
        }
    }

    /// <summary>
    /// Every Slot.Path and the UpdateSlots scan use this folder, which is created on demand.
    /// </summary>
    public static string GetSaveFolder()
    {
        string path = persistentDataPath;
        
        path = CheckAndChangePath(path, Checker, Exchangable, Change);
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        return path;
    }

    /// <summary>
    /// Replaces the first occurrence of exchangable in path with change, but only when checker also
    /// occurs: a path ending in AppData/LocalLow/Studio/Game becomes AppData/Local/Studio/Game.
    /// Once a rewrite is cached, the arguments are ignored and the cached result is returned.
    /// </summary>
    static string CheckAndChangePath(string path, string checker, string exchangable, string change)
    {
        if (!string.IsNullOrEmpty(_cachedPath))
        {
            return _cachedPath;
        }
        
        var indexOfChecker = path.IndexOf(checker);
        var indexOfExchangable = path.IndexOf(exchangable);
        
        // Without both markers the path is returned unchanged and nothing is cached.
        if(indexOfChecker < 0 || indexOfExchangable < 0)
        {
            return path;
        }
        
        string firstPathPart =  path.Substring(0, indexOfExchangable);
        string secondPathPart = path.Substring(indexOfExchangable + exchangable.Length);
        return _cachedPath = firstPathPart + change + secondPathPart;
    }

    /// <summary>
    /// Each save type maps to a file name prefix; Slot.Path appends the index and .dat, and
    /// UpdateSlots matches file names against these prefixes with StartsWith. No prefix begins
    /// another, so a file name matches at most one type.
    /// </summary>
    static SaveGameProvider()
    {
        _slotNames = new Dictionary<ESaveType, string>
        {
            {ESaveType.Current, "CurrentSaveData" },
            {ESaveType.Quick, "QuickSaveData" },
            {ESaveType.MenuAndCrash, "MenuSaveData" },
            {ESaveType.User, "UserSaveData" },
            {ESaveType.Victory, "VictorySaveData" },
            {ESaveType.DLC1Victory, "DLC1VictorySaveData" },
            {ESaveType.SaveExclusive, "ExclusiveSaveData" },
            {ESaveType.Unknown, "UnknownSaveData" }
        };
    }

    /// <summary>
    /// Lazily builds one shared BinaryFormatter whose surrogate selector serializes the listed
    /// Unity and project types through these surrogates; the first access pays the setup cost.
    /// </summary>
    public static BinaryFormatter DataFormatter
    {
        get
        {
            if (_dataFormatter == null)
            {
                _dataFormatter = new BinaryFormatter();
                
                var surrogates = new SurrogateSelector();
                
                surrogates.AddSurrogate(typeof(Bounds),               new StreamingContext(StreamingContextStates.All), new BoundsSerializationSurrogate());
                surrogates.AddSurrogate(typeof(AnimationCurve),       new StreamingContext(StreamingContextStates.All), new AnimationCurveSerializationSurrogate());
                surrogates.AddSurrogate(typeof(GameObject),           new StreamingContext(StreamingContextStates.All), new GameObjectSerializationSurrogate());
                surrogates.AddSurrogate(typeof(Vector2),              new StreamingContext(StreamingContextStates.All), new Vector2SerializationSurrogate());
                surrogates.AddSurrogate(typeof(Vector3),              new StreamingContext(StreamingContextStates.All), new Vector3SerializationSurrogate());
                surrogates.AddSurrogate(typeof(Quaternion),           new StreamingContext(StreamingContextStates.All), new QuaternionSerializationSurrogate());
                surrogates.AddSurrogate(typeof(HashSet<string>),      new StreamingContext(StreamingContextStates.All), new HashSetSerializationSurrogate<string>());
                surrogates.AddSurrogate(typeof(HashSet<int>),         new StreamingContext(StreamingContextStates.All), new HashSetSerializationSurrogate<int>());
                surrogates.AddSurrogate(typeof(Dictionary<string, string>), new StreamingContext(StreamingContextStates.All), new DictionarySerializationSurrogate<string, string>());
                surrogates.AddSurrogate(typeof(PrefabRef),            new StreamingContext(StreamingContextStates.All), new PrefabRefSerializationSurrogate());
                surrogates.AddSurrogate(typeof(TextAssetRef),         new StreamingContext(StreamingContextStates.All), new TextAssetRefSerializationSurrogate());
                surrogates.AddSurrogate(typeof(SpriteRef),            new StreamingContext(StreamingContextStates.All), new SpriteRefSerializationSurrogate());
                surrogates.AddSurrogate(typeof(Texture2D),            new StreamingContext(StreamingContextStates.All), new Texture2DSerializationSurrogate());
                surrogates.AddSurrogate(typeof(Wariant),              new StreamingContext(StreamingContextStates.All), new WariantSerializationSurrogate());
                
                _dataFormatter.SurrogateSelector = surrogates;
            }

            return _dataFormatter;
        }
    }

    /// <summary>
    /// Reads only the header of a save for slot listings: PreLoad yields the JSON text, which is
    /// cut before the lastCarriageUID key and parsed, and the fields found are copied into a
    /// SimpleSaveData. Returns null when the stream can't be read, the text is null, parsing
    /// throws, or the key is absent.
    /// </summary>
    public static SimpleSaveData LoadSimple(string filePath)
    {
        SimpleSaveData result = null;
        // OpenOrCreate means a missing path gets an empty file created rather than an exception.
        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
        {
            try
            {
                if (!fs.CanRead)
                {
                    Debug.LogWarning("Can't read save file for path " + filePath);
                    return null;
                }

                var timer = new System.Diagnostics.Stopwatch();
                timer.Start();
                string json = JsonSerializer<SaveGameData>.PreLoad(fs);
                if (json == null)
                {
                    Debug.LogWarning("Invalid save file " + filePath);
                    return null;
                }

                // Only fields serialized before lastCarriageUID are visible to this header parse;
                // anything written after it needs the full load.
                int lastCarriageUIDIndex = json.IndexOf("lastCarriageUID");
                if (lastCarriageUIDIndex != -1)
                {
                    // Drops the two characters before the key name, its opening quote and the
                    // comma before that, then closes the object:
                    // ,"gameGuid":"g","lastCarriageUID":7 becomes ,"gameGuid":"g"} which JObject
                    // can parse.
                    string trimedJson = json.Substring(0, lastCarriageUIDIndex - 2) + "}";
                    JObject parsedSave = JObject.Parse(trimedJson);

                    result = new SimpleSaveData();
                    // Every key is optional; a missing one leaves the SimpleSaveData default.
                    if (parsedSave != null)
                    {
                        JToken version = parsedSave["saveDataVersion"];
                        if (version != null)
                        {
                            result.saveDataVersion = version.Value<int>();
                        }

                        JToken tEdition = parsedSave["isTrainiumEdition"];
                        if (tEdition != null)
                        {
                            result.isTrainiumEdition = tEdition.Value<bool>();
                        }
                        
                        JToken needDLC1 = parsedSave["needDLC1"];
                        if (needDLC1 != null)
                        {
                            result.needDLC1 = needDLC1.Value<bool>();
                        }

                        // The screen record is created even without a screenshot, so callers get
                        // an empty record rather than null.
                        result.screen = new Texture2DSerialized();
                        JToken screen = parsedSave["screen"];
                        if (screen != null)
                        {
                            result.screen.name = screen["name"].Value<string>();
                            result.screen.width = screen["width"].Value<int>();
                            result.screen.height = screen["height"].Value<int>();
                            result.screen.format = screen["format"].Value<int>();

                            // Pixel data is stored as base64; it is decoded and copied into a new
                            // array of the same length.
                            string encoded = screen["raw"].Value<string>();
                            var raw = Convert.FromBase64String(encoded);
                            result.screen.raw = new byte[raw.Length];
                            Array.Copy(raw,result.screen.raw, raw.Length);
                        }

                        JToken playerData = parsedSave["playerData"];
                        if (playerData != null)
                        {
                            result.money = playerData["money"].Value<float>();
                            result.sceneName = playerData["sceneName"].Value<string>();
                            result.stationCaption = playerData["stationCaption"].Value<string>();
                        }

                        JToken timeLineData = parsedSave["timeLineData"];
                        if (timeLineData != null)
                        {
                            result.gameTime = timeLineData["currentGameDate"].Value<long>();
                        }

                        JToken gameProgress = parsedSave["gameProgress"];
                        if (gameProgress != null)
                        {
                            // Progress is stored as the enum's integer value.
                            result.gameProgress = (EGameProgress)gameProgress.Value<int>();
                        }
                        else
                        {
                            // Older saves without gameProgress fall back to isSandBox: true maps
                            // to Sanbox, false to Coupon; with neither key the default stays.
                            JToken isSandBox = parsedSave["isSandBox"];
                            if(isSandBox != null)
                            {
                                result.gameProgress = isSandBox.Value<bool>() ? EGameProgress.Sanbox : EGameProgress.Coupon;
                            }
                        }

                        JToken gameName = parsedSave["gameName"];
                        if(gameName != null)
                        {
                            result.gameName = gameName.Value<string>();
                        }

                        JToken gameGuid = parsedSave["gameGuid"];
                        if(gameGuid != null)
                        {
                            result.gameGuid = gameGuid.Value<string>();
                        }
                    }
                }
                
                timer.Stop();
                // Load timing is logged only when _drawDebug is set.
                if (_drawDebug)
                {
                    Debug.Log("JSON SIMPLE LOAD " + (SpecialModifiers.Context.enableSaveObfuscation ? "with encryption: " : "without encryption: ") +
                              timer.ElapsedMilliseconds + " Path : " + filePath);
                }
            }
            catch (Exception e)
            {
                // Any parse or decode error is logged and makes the result null, so callers treat
                // the file as unreadable.
                Debug.LogError("Corrupted save file at path: " + filePath + ".\n" + e.Message);
                result = null;
            }
            finally
            {
                fs.Dispose();
                fs.Close();
            }
        }
        
        return result;
    }

    /// <summary>
    /// Full load of a save file, used for upgrades, slot loading and as a fallback when the header
    /// summary is incomplete.
    /// </summary>
    static SaveGameData LoadInternal(string filePath)
    {
        return JsonSerializer<SaveGameData>.Load(filePath, true);
    }

    /// <summary>
    /// Returns null when the summary may be loaded, otherwise the reason, which is also logged.
    /// Accepted versions lie from LastSupportedRevision to SvnRevision inclusive: with these at 400
    /// and 500, saves of 350 or 510 are rejected and 450 passes. Edition and DLC1 saves also need
    /// the matching context flag.
    /// </summary>
    public static string IsCorrectSaveData(SimpleSaveData data)
    {
        if (data == null)
        {
            return "Data is null";
        }
        
        var context = SpecialModifiers.Context;
        
        if (data.saveDataVersion > GameHelper.SvnRevision ||
            data.saveDataVersion < GameHelper.LastSupportedRevision)
        {
            string message = "Save file version " + data.saveDataVersion +
                             " is not compatible with current game version " + GameHelper.SvnRevision;
            Debug.LogWarning(message);
            return message;
        }

        if (!context.enableTE && data.isTrainiumEdition)
        {
            string message = "Can't use save file from Trainium Edition version";
            Debug.LogWarning(message);
            return message;
        }

        if (!context.enableDLC1 && data.needDLC1)
        {
            string message = "Can't use save file from DLC1 game";
            Debug.LogWarning(message);
            return message;
        }
        
        return null;
    }

    /// <summary>
    /// On failure LastSavePath holds a message instead of a path, so check the return value before
    /// using it as one.
    /// </summary>
    public static bool SaveInternal(SaveGameData data, string path)
    {
        var isSaved = JsonSerializer<SaveGameData>.Save(data, path);
        LastSavePath = isSaved
            ? path
            : "Game wasn't saved";
        return isSaved;
    }

    /// <summary>
    /// Coroutine that builds a new game's save data step by step, yielding null between groups so
    /// the work spreads over frames; the last yielded value is the finished SaveGameData, so the
    /// caller must keep the final Current.
    /// </summary>
    public static IEnumerator CreateInitialDataFromPrefab(string gameName, string initialSceneName, Difficulties difficulties, bool sandbox)
    {
        SaveGameData saveData = new SaveGameData();
        saveData.Init();
        
        saveData.playerData = Player.GetInitData(difficulties);

        saveData.isTrainiumEdition = SpecialModifiers.Context.enableTE;
        saveData.isSandBox = sandbox;
        saveData.gameProgress = sandbox ? EGameProgress.Sanbox : EGameProgress.Coupon;
            
        // Svn.Revision must parse as an int, otherwise int.Parse throws and the coroutine stops.
        saveData.saveDataVersion = int.Parse(Svn.Revision);
        saveData.gameName = gameName;
        // This new id becomes the key the game's slots are grouped under in _slotMap.
        saveData.gameGuid = Guid.NewGuid().ToString();
        
        saveData.timeLineData = GameTimeLine.GetInitData();
        
        // The shared Game.random is replaced before its state is captured into the save.
        Game.random = new Rnd();
        saveData.randomData = Game.random.Save();

        yield return null;
        
        // The item manager is reset and the player's chest id cleared before item data is
        // captured, so the saved item data starts from that reset state.
        Game.itemManager.Reset();
        Game.player.chestItemId = -1;
        saveData.itemManagerData = Game.itemManager.GetSaveData();

        yield return null;
        
        saveData.organizationManagerData = OrganizationManager.GetInitData();
        
        yield return null;

        saveData.economyManagerData = EconomyManager.GetInitData(difficulties);
        saveData.wmNodeManagerData = WMNodeManager.GetInitData(difficulties, initialSceneName);

        yield return null;
        
        saveData.personPoolData = PersonPool.InitialData();
        
        yield return null;
        
        saveData.questManagerData = QuestManager.InitialSaveData(difficulties);
        
        yield return null;
        
        saveData.wmNpcManagerData = WMNpcManager.GetInitData(difficulties);
        saveData.historyEventManagerData = HistoryEventManager.GetInitData();
        saveData.mailManagerData = MailManager.GetInitData();
        saveData.featureManagerData = FeatureManager.GetInitData();
        saveData.conversationManagerData = ConversationManager.GetInitData();
        saveData.gameLevelData = GameLevel.GetInitDate();
        saveData.wmShipManagerData = WMShipManager.GetInitData();
        saveData.nuManagerData = NUManager.GetInitData();
        saveData.statisticData = StatisticManager.GetInitData(difficulties);
        saveData.stationDepoManagerData = StationDepoManager.GetInitData();
        saveData.easterEggManagerData = EasterEggManager.GetInitData();

        yield return null;
        
        // The train comes from Options.SandBox and the TE flag, giving four combinations for the
        // four prefab constants.
        string trainPrefabPath = Options.SandBox ? (SpecialModifiers.Context.enableTE ? InitSandboxTrainTE : InitSandboxTrain) : (SpecialModifiers.Context.enableTE ? InitTeTrainPrefabPath : InitTrainPrefabPath);
        // If the prefab or its TrainHolder is missing, this line throws and the coroutine ends
        // without a result.
        TrainContext trainPrefabContext = ((GameObject)Resources.Load(trainPrefabPath, typeof (GameObject))).GetComponent<TrainHolder>().Context;

        saveData.train = new TrainContext();

        saveData.train.viewUri = trainPrefabContext.viewUri;
        saveData.train.name = trainPrefabContext.name;

        saveData.train.locomotiveData = trainPrefabContext.locomotiveData;
        CarriageModifiersContext locoModifier = saveData.train.locomotiveData.modifiersContext;
        // Train parts take successive values of lastCarriageUID: locomotive first, then the tender
        // when its item type is not -1, then carriages in list order. With a tender and two
        // carriages and the counter at 0, they get 0, 1, 2 and 3, leaving the counter at 4.
        locoModifier.uid = saveData.lastCarriageUID++;

        saveData.train.tenderData = trainPrefabContext.tenderData;
        if (saveData.train.tenderData != null && saveData.train.tenderData.carriageSaveData.itemTypeUID != -1)
        {
            CarriageModifiersContext tenderModifier = saveData.train.tenderData.modifiersContext;
            tenderModifier.uid = saveData.lastCarriageUID++;
        }

        saveData.train.carriageData = trainPrefabContext.carriageData;
        for (int i = 0; i < saveData.train.carriageData.Count; ++i)
        {
            CarriageModifiersContext carriageModifier = saveData.train.carriageData[i].modifiersContext;
            carriageModifier.uid = saveData.lastCarriageUID++;
        }
        
        yield return null;

        saveData.tutorialData = TutorialManager.GetInitData();
        
        // The final yield carries the result rather than null.
        yield return saveData;
    }

    /// <summary>
    /// One save file: type and index fix its file name, ssd is its header summary, and corrupted
    /// holds the JSON reader message when the file could not be parsed.
    /// </summary>
    public class Slot
    {
        public ESaveType type;
        public int index;
        public SimpleSaveData ssd;
        public string corrupted;
        public string fileName;

        /// <summary>
        /// A User slot with index 3 resolves to the save folder plus /UserSaveData3.dat.
        /// </summary>
        public string Path => GetSaveFolder() + "/" + _slotNames[type] + index + ".dat";

        /// <summary>
        /// Reads the timestamp from disk on every access.
        /// </summary>
        public DateTime FileWriteTime
        {
            get
            {
                DateTime writeTime = File.GetLastWriteTime(Path);
                return writeTime;
            }
        }
    }

    /// <summary>
    /// Requires UpdateSlots to have run. The slot's summary is replaced before the write, so
    /// listings show the new header even if SaveInternal then fails.
    /// </summary>
    public static bool SaveSlot(Slot slot, SaveGameData data)
    {
        if (_slotUsage == null)
        {
            Debug.LogError("Wrong call order");
            return false;
        }
        
        UpdateDebugTime(slot.type);
        slot.ssd = new SimpleSaveData(data);
        
        bool result = SaveInternal(data, slot.Path);

        return result;
    }

    /// <summary>
    /// Requires UpdateSlots to have run; returns the full data of the slot's file.
    /// </summary>
    public static SaveGameData LoadSlot(Slot slot)
    {
        if (_slotUsage == null)
        {
            Debug.LogError("Wrong call order");
            return null;
        }
        SaveGameData loadData = LoadInternal(slot.Path);

        return loadData;
    }

    /// <summary>
    /// Scanned and allocated slots grouped by game id; saves without an id sit under the empty
    /// string. Slots() returns this same dictionary.
    /// </summary>
    static Dictionary<string, List<Slot>> _slotMap = new Dictionary<string, List<Slot>>();
    
    static Dictionary<ESaveType, string> _slotNames;
    /// <summary>
    /// Used indices per type; it also acts as the flag that a scan has happened, staying null until
    /// the first UpdateSlots.
    /// </summary>
    static Dictionary<ESaveType, HashSet<int>> _slotUsage;
    private static BinaryFormatter _dataFormatter;

    static void UpdateDebugTime(ESaveType saveType)
    {
        DateTime dtNow = DateTime.Now;
        switch (saveType)
        {
            case ESaveType.Current: currentSaveTime = dtNow; break;
            case ESaveType.Quick: quickSaveTime = dtNow; break;
            case ESaveType.MenuAndCrash: menuSaveTime = dtNow; break;
            case ESaveType.User: userSaveTime = dtNow; break;
        }
    }

    /// <summary>
    /// Scans the save folder once, or again when forced, rebuilding _slotMap and _slotUsage from
    /// the .dat files found. A file becomes a slot only when its name is a known prefix followed by
    /// an integer, and enters both maps only when a summary could be obtained.
    /// </summary>
    public static void UpdateSlots(bool forced = false)
    {
        if (_slotUsage != null && !forced)
        {
            return;
        }
        _slotMap.Clear();
        if (_slotUsage == null)
        {
            _slotUsage = new Dictionary<ESaveType, HashSet<int>>();
        }
        else _slotUsage.Clear();

        // Every save type gets an empty index set first, so later lookups by type find a set even
        // for types with no files; the cast requires an int-based enum.
        List<int> types = new List<int>((int[])Enum.GetValues(typeof(ESaveType)));

        foreach (int t in types)
        {
            _slotUsage.Add((ESaveType) t, new HashSet<int>());
        }

        string saveFolder = GetSaveFolder();
        DirectoryInfo dir = new DirectoryInfo(saveFolder);
        
        FileInfo[] files = dir.GetFiles("*.dat");
        foreach (FileInfo file in files)
        {
            Slot slot = new Slot();
            bool slotTypeFound = false;
            // iterate over slot types to detect type of current slot
            foreach (var namesPair in _slotNames)
            {
                // saves begins with one of the slot names
                if (file.Name.StartsWith(namesPair.Value))
                {
                    slot.type = namesPair.Key;
                    // UserSaveData12.dat leaves 12.dat; splitting on the dot gives 12 as the
                    // index. A name like UserSaveDataOld.dat fails TryParse and the next prefix is
                    // tried.
                    string indexString = file.Name.Substring(namesPair.Value.Length);

                    // split slot index from extension
                    string[] splitIndex = indexString.Split('.');
                    if (splitIndex.Length == 0)
                    {
                        continue;
                    }

                    // slot index should be a number
                    if (!int.TryParse(splitIndex[0], out slot.index))
                    {
                        continue;
                    }

                    slotTypeFound = true;
                    break;
                }
            }

            if (!slotTypeFound)
            {
                continue;
            }
            
            try
            {
                // The header summary is tried first; when it is missing or lacks a station
                // caption, the file is fully loaded and the summary built from that data.
                slot.ssd = LoadSimple(file.FullName);
                if (slot.ssd == null || string.IsNullOrEmpty(slot.ssd.stationCaption))
                {
                    SaveGameData saveGameData = LoadInternal(file.FullName);
                    if (saveGameData != null)
                    {
                        slot.ssd = new SimpleSaveData(saveGameData);
                    }
                }
            }
            catch (JsonReaderException readerException)
            {
                // A reader error marks the slot corrupted; the slot keeps a summary only if
                // LoadSimple had already produced one.
                slot.corrupted = readerException.Message;
                Debug.LogError("Corrupted save file. " + readerException.Message);
            }

            
            if (slot.ssd != null)
            {
                // A null id is turned into the empty string so it can serve as a dictionary key.
                if (slot.ssd.gameGuid == null) slot.ssd.gameGuid = string.Empty;
                if (_slotMap.ContainsKey(slot.ssd.gameGuid))
                {
                    _slotMap[slot.ssd.gameGuid].Add(slot);
                }
                else
                {
                    List<Slot> slots = new List<Slot>() {slot};
                    _slotMap.Add(slot.ssd.gameGuid, slots);
                }
                
                // Marking the index used keeps AllocateSlot from handing it out again.
                HashSet<int> set = _slotUsage.ContainsKey(slot.type) ? _slotUsage[slot.type] : new HashSet<int>();
                set.Add(slot.index);
                _slotUsage[slot.type] = set;
            }
        }
    }

    /// <summary>
    /// Scans on first use and returns the live map, which AllocateSlot and FreeSlot later change in
    /// place.
    /// </summary>
    public static Dictionary<string, List<Slot>> Slots()
    {
        UpdateSlots();
        return _slotMap;
    }
    
    /// <summary>
    /// With the visibleGameSessions debug flag on, the lookup is limited to the running game's
    /// slots; otherwise a slot of this type from any game can be returned.
    /// </summary>
    public static Slot FindSlot(ESaveType type)
    {
        UpdateSlots();
        
        bool visibleGameSessions = SpecialModifiersDebugFlags.Context.visibleGameSessions;
        string gameGuid = visibleGameSessions ? Game.Instance.gameGuid : null;

        return FindSlot(gameGuid, type);
    }
    
    /// <summary>
    /// A null id returns the first slot of the type in any game, in dictionary enumeration order
    /// and without a compatibility check; a given id returns the first of that game's slots of the
    /// type that IsCorrectSaveData accepts. Null when nothing matches.
    /// </summary>
    public static Slot FindSlot(string gameGuid, ESaveType type)
    {
        UpdateSlots();
        
        if(gameGuid == null)
        {
            foreach(var kvp in _slotMap)
            {
                foreach(var slot in kvp.Value)
                {
                    if(slot.type == type)
                    {
                        return slot;
                    }
                }
            }
        }
        else
        {
            if (_slotMap.ContainsKey(gameGuid))
            {
                var list = _slotMap[gameGuid];
                foreach(var slot in list)
                {
                    // IsCorrectSaveData logs a warning for each rejected candidate.
                    if (slot.type == type && IsCorrectSaveData(slot.ssd) == null)
                    {
                        return slot;
                    }
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Same matching rules as FindSlot, but collects every match; the list is empty when none
    /// match.
    /// </summary>
    public static List<Slot> FindSlots(string gameGuid, ESaveType type)
    {
        var result = new List<Slot>();
        UpdateSlots();
        
        if(gameGuid == null)
        {
            foreach(var kvp in _slotMap)
            {
                foreach(var slot in kvp.Value)
                {
                    if(slot.type == type)
                    {
                        result.Add(slot);
                    }
                }
            }
        }
        else
        {
            if (_slotMap.ContainsKey(gameGuid))
            {
                var list = _slotMap[gameGuid];
                foreach(var slot in list)
                {
                    if (slot.type == type && IsCorrectSaveData(slot.ssd) == null)
                    {
                        result.Add(slot);
                    }
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Returns a slot to save into for the given game and type, registered in both maps. Without
    /// visible game sessions, Current, Quick and MenuAndCrash keep one slot each: an existing one
    /// of that type from any game is moved under the new id and reused, so saving overwrites its
    /// file.
    /// </summary>
    public static Slot AllocateSlot(string gameGuid, ESaveType type)
    {
        UpdateSlots();
        
        bool visibleGameSessions = SpecialModifiersDebugFlags.Context.visibleGameSessions;
        if (!visibleGameSessions)
        {
            if (type == ESaveType.Current || type == ESaveType.Quick || type == ESaveType.MenuAndCrash)
            {
                var slot = FindSlot(default(string), type);
                if (slot != null)
                {
                    // On this path a null id is stored under the empty string.
                    gameGuid = gameGuid ?? string.Empty;
                    foreach (var list in _slotMap.Values) list.Remove(slot);
                    if (!_slotMap.ContainsKey(gameGuid)) _slotMap.Add(gameGuid, new List<Slot>());
                    _slotMap[gameGuid].Add(slot);
                    if (slot.ssd != null) slot.ssd.gameGuid = gameGuid;
                    return slot;
                }
            }
        }
        
        // Otherwise the lowest free index is taken: with 0, 1 and 3 in use, the new slot gets 2.
        // It has no summary yet, and gameGuid must be non-null here because Dictionary throws on a
        // null key.
        var result = new Slot {type = type, index = 0};
        while (_slotUsage[type].Contains(result.index)) result.index++;
        if (!_slotMap.ContainsKey(gameGuid))
        {
            _slotMap.Add(gameGuid, new List<Slot>());
        }
        _slotMap[gameGuid].Add(result);
        _slotUsage[type].Add(result.index);

        return result;
    }

    /// <summary>
    /// A null slot is ignored; otherwise the index is released for reuse, the slot leaves its
    /// game's list when it has a summary, and its file is deleted.
    /// </summary>
    public static void FreeSlot(Slot slot)
    {
        if (slot == null)
        {
            return;
        }
        
        if (_slotUsage == null)
        {
            Debug.LogError("Wrong call order");
            return;
        }
        
        _slotUsage[slot.type].Remove(slot.index);
        if(slot.ssd!=null && _slotMap.ContainsKey(slot.ssd.gameGuid))
        {
            _slotMap[slot.ssd.gameGuid].Remove(slot);
        }
        DeleteIfExists(slot.Path);
    }
}
