using UnityEngine;
using Newtonsoft.Json;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System;
using System.Text;

/// <summary>
/// IMGUI debug overlay. OnGUI draws the in-mission panel, and DrawStationSceneDebugUI is called
/// from outside for station and world-map scenes. The static fields keep their values across
/// instances and scene loads.
/// </summary>
public class UIDebugPanel : MonoBehaviour
{
    private const int buttonSize = 20;
    private const int buttonWidthBig = 60;
    private const int buttonHeightBig = 27;

    

    private Vector2 _spawnScroll = Vector2.zero;

    private const int _firstButtonRowOffset = 130;
    private PersonController _actor;

    private MiniGameHolder _miniGameHolder;

    /// <summary>
    /// Chooses which single panel fills the central area. It is static, so the choice survives
    /// scene changes until "Hide all" resets it.
    /// </summary>
    private static ECentralPlaceInfo centralPlaceState = ECentralPlaceInfo.None;


    private const int _buttonHeight = 25;
    private const int _buttonWidth = 130;
    private static readonly Rect _centralPanelPos = new Rect(160, 120, 100, _buttonHeight - 7);
    private static readonly Rect _backGroundPos = new Rect(160, 120, 2000, 2000);

    /// <summary>
    /// Shared by DrawStationSceneDebugUI and DrawWorldMapSceneDebugUI. Each one rewrites its
    /// position and size before use, so neither depends on what the other left in it.
    /// </summary>
    private static Rect _guiPos = new Rect(10, 200, 100, 27);
    /// <summary>
    /// This field is read by ShowTrainEngineStatistic. OnGUI declares a local with the same name
    /// that hides it, so the engine stats are always drawn at (500, 300).
    /// </summary>
    private Vector2 pos = new Vector2(500, 300);
    public static Character selectedCharacter = null;
    /// <summary>
    /// Sorted town-name cache, filled on the first Teleport draw and never refreshed after that.
    /// </summary>
    private static readonly List<string> _townNameList = new List<string>();
    /// <summary>
    /// Passed to Player.Teleport. It only becomes user-editable when the worldMapTest flag is off.
    /// </summary>
    private static bool _moveIntoTownAfterTeleport = true;

    private static bool _showTrainEngineStat = false;

    private static Action tk, tl, tm, tn, tq, tt, tu;

    void OnGUI()
    {
        // Both checks run on every IMGUI event. Returning early means no control is created at
        // all, so the panel costs nothing while it is disabled.
        if (!SpecialModifiers.Context.enableDebugTools)
            return;

        // Nearly everything below reads Train.userTrain directly, so the panel stays hidden until
        // a user train exists.
        if (!Game.showDebugInfo || !UIManager.IsAlive || !UIManager.instance.ShowUI ||
             Train.userTrain == null)
            return;

        float oy = _firstButtonRowOffset;
        if (SelectionVisitorHolder.CurrentSelectionVisitor != null)
        {
            // The current selection overrides any character picked by hand in the character panel.
            // This happens on every GUI event for as long as a selection visitor exists.
            _actor = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;

            if (_actor != null)
            {
                if (selectedCharacter != _actor.Model)
                    selectedCharacter = _actor.Model;
            }
        }

        DrawCharacterPanel(_centralPanelPos);

        if (GUI.Button(new Rect(40, oy, buttonSize, buttonSize), "R"))
        {
            // The holder is loaded from Resources on each click. When the asset or the created
            // minigame is null, the click does nothing.
            _miniGameHolder = Resources.Load("Database/System/Levels/Riders_minigame/Riders_1", typeof(MiniGameHolder)) as MiniGameHolder;

            if (_miniGameHolder != null)
            {
                MiniGame mg = MiniGame.Factory.Instance.CreateMVCFromHolder(_miniGameHolder);
                if (mg != null)
                {
                    // The minigame is registered with the manager before its object scheme is
                    // generated and its objects are created.
                    Singleton<MiniGameManager>.instance.Add(mg);
                    mg.GenerateMiniGameObjectsScheme();
                    mg.CreateMiniGameObjects(true);
                }
            }
        }

        if (GUI.Button(new Rect(60, oy, buttonSize, buttonSize), "r"))
        {
            // Sets the stunned flag on every transport the manager holds, not only nearby ones.
            for (int i = 0; i < Singleton<TransportManager>.instance.Entities().Count; ++i)
            {
                Transport transport = Singleton<TransportManager>.instance.Entities()[i];
                transport.stunned = true;
            }
        }

        oy -= buttonSize;

        // A local layout cursor. Each row below moves down 37 px, which leaves 10 px between the
        // 27 px buttons.
        Rect pos = new Rect(10, 200, 100, buttonHeightBig);

        oy += buttonWidthBig;

        pos.y += 37;
        pos.width = 100;

        if (GUI.Button(pos, "WIN", UIHelper.GUIStyleButton))
        {
            BaseGameScene<ActionSceneController>.instance.GameWin(false);
        }

        pos.y += 37;
        if (GUI.Button(pos, "LOSE", UIHelper.GUIStyleButton))
        {
            BaseGameScene<ActionSceneController>.instance.GameLoss(false);
        }

        pos.y += 37;
        // The slider is built from the current value on every event. The 0.001 threshold means
        // DayTime01 is written only when the user actually drags, not on every repaint.
        float t = GUI.HorizontalSlider(pos, Game.timeLine.DayTime01, 0f, 1f);
        if (Mathf.Abs(t - Game.timeLine.DayTime01) > 0.001f)
        {
            Game.timeLine.DayTime01 = t;
        }

        pos.y += 37;
        GUI.Label(
            new Rect(pos.x, pos.y, 400, pos.height),
            "Train driver: " + (Train.userTrain.Driver == null ? "NULL" : Train.userTrain.Driver.Name));

        pos.y += 37;
        if (GUI.Button(pos, "Engine", UIHelper.GUIStyleButton))
        {
            _showTrainEngineStat = !_showTrainEngineStat;
        }

        pos.y += 37;
        // Takes pos by ref, so the rows below continue under the last carriage row.
        DrawCarriageDamage(ref pos);

        pos.y += 37;
        pos.x = 0;
        pos.width = 400;
        pos.height = 20;

        GUIStyle fontStyle = UIHelper.GUIStyleFontBold;

        if (Game.IsAction)
        {
            // StartUpDataURI is shown during action scenes. The active Unity scene name is the
            // fallback.
            string scn;

            if (Game.IsAction)
                scn = Singleton<LevelStartupDataHolder>.instance.StartUpDataURI;
            else
                scn = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

            GUI.Label(pos, "Scene: " + scn, fontStyle);

            pos.y += 20;

            float dw = 500;
            float dh = 300;

            // A 500x300 area pinned to the top-right corner. Every Begin call from here on needs
            // its matching End, in reverse order, or IMGUI raises layout errors.
            Rect rect = new Rect(Screen.width - dw, 20, dw, dh);
            GUILayout.BeginArea(rect);
            _spawnScroll = GUILayout.BeginScrollView(_spawnScroll);

            if (Singleton<MiniGameManager>.instance != null)
            {
                GUILayout.BeginVertical();
                {
                    List<MiniGame> miniGames = Singleton<MiniGameManager>.instance.Entities();

                    for (int i = 0, cnt = miniGames.Count; i < cnt; ++i)
                    {
                        MiniGame mg = miniGames[i];
                        if (mg != null)
                        {
                            List<MiniGame.SpawnStats> allStats = mg.AllSpawnStats;
                            // Every spawn stat is listed, so this number is the count of entries
                            // printed below the summary line.
                            int eventsLeft = allStats.Count;

                            string msg = string.Format("{0}, {1}, {2}, {3}, {4}\n {5:F3}, {6}, {7}", mg.Name, mg.ContextUri, mg.Id, eventsLeft ,
                            mg.ContextUri, mg.LastDt, mg.IsDynamic, mg.IsFreeSpace.ToString());

                            GUILayout.TextArea(msg);

                            for (int j = 0; j < eventsLeft; ++j)
                            {
                                GUILayout.TextArea(allStats[j].ToString());
                            }
                        }
                    }
                }
                GUILayout.EndVertical();
            }

            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        ShowTrainEngineStatistic();
    }


    /// <summary>
    /// One row per carriage with name, +HP, -HP and detach buttons, 22 px apart. Separate tenders
    /// are skipped, so the yellow index counts only the carriages that are shown and can differ
    /// from the train index i.
    /// </summary>
    private static void DrawCarriageDamage(ref Rect pos)
    {
        float startX = pos.x;
        pos.width = 230;
        pos.height = 22;
        
        int carIndex = 0;
        for (int i = 0; i < Train.userTrain.CarriagesCount; ++i)
        {
            Carriage c = Train.userTrain.GetCarriage(i);
            if (c.IsSepareateTender)
                continue;

            // Each step is 24% of base HP. For example, a carriage with BaseHp 500 is repaired or
            // damaged by 120 per click.
            float cHP = c.BaseHp * 0.24f;

            pos.x = startX;
            pos.width = 230;
            
            // GUIStyleButton is a shared style object. Its alignment is set to left for the name
            // button and then put back to centre, because other buttons use the same style.
            UIHelper.GUIStyleButton.alignment = TextAnchor.MiddleLeft;
            string btnText = (carIndex++).ToString().SetColor(Color.yellow) + " " + c.Name;
            if (GUI.Button(pos, btnText, UIHelper.GUIStyleButton))
            {
                
            }

            UIHelper.GUIStyleButton.alignment = TextAnchor.MiddleCenter;
            pos.x += pos.width;
            pos.width = 50;
            if (GUI.Button(pos, "+ HP".SetColor(Color.green), UIHelper.GUIStyleButton))
            {
                c.AcceptFix(cHP);
            }

            pos.x += pos.width;

            if (GUI.Button(pos, "- HP".SetColor(Color.red), UIHelper.GUIStyleButton))
            {
                c.AcceptDamage(cHP);
            }

            pos.x += pos.width;
            if (GUI.Button(pos, "det".SetColor(Color.red), UIHelper.GUIStyleButton))
            {
                Train.userTrain.DetachCarriage(c);
            }

            pos.x += pos.width;

            pos.y += 22;
        } 
    }

    void ShowTrainEngineStatistic()
    {
        // The engine must exist before Movement.DrawDebugInfo is called. The toggle alone is not
        // enough.
        if (Train.userTrain == null ||
            Train.userTrain.Locomotive == null ||
            Train.userTrain.Locomotive.Engine == null)
            return;

        if (_showTrainEngineStat)
        {
            Train.userTrain.Movement.DrawDebugInfo(pos);
        }
    }

    /// <summary>
    /// Draws caption/value rows. pos is passed by value, so the caller's rect does not change. Each
    /// row resets x to the column start, draws a right-aligned caption and a left-aligned value,
    /// then moves down 22 px.
    /// </summary>
    private static void DrawGameSessionDebugInfo(Rect pos, int captionWidth, int valueWidth)
    {
        float posX = pos.x;

        string swapRightCaption, swapValue;

        pos.x = posX;
        swapRightCaption = "Game Level ";
        swapValue = Game.player.Level.ToString();
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        // This row only appears while level-by-score is enabled, so the rows below shift up when
        // it is off.
        if (SpecialModifiersDebugFlags.Context.enableLevelByScore)
        {

            pos.x = posX;
            swapRightCaption = "Level by score ";
            swapValue = Game.gameLevel.CurrentLevelByScore.ToString();
            UIHelper.AlignmentRight(captionWidth);
            UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
            UIHelper.AlignmentLeft(valueWidth);
            UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
            pos.y += 22;
        }

        pos.x = posX;
        swapRightCaption = "Money ";
        swapValue = UIHelper.MoneyToString(Game.player.Money);
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;

        // The number in brackets is whole days since the timeline start date. For example, 45.7
        // days shows as 45.
        TimeSpan t = Game.timeLine.Date - GameTimeLine.startDate;

        swapRightCaption = "Current date ";
        swapValue = Game.timeLine.Date.ToShortDateString() + " (" + t.Days.ToString("0") + ")";
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "Play time ";
        // Session seconds are cut to an int before formatting. For example, 3725.9 s is shown as
        // 01:02:05.
        swapValue = new TimeSpan(0, 0, (int)Game.statisticManager.GameSessionTimeSec).ToString();
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "Game phase ";
        swapValue = Game.Instance.GameProgress.ToString();
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "Trainium edition ";
        swapValue = SpecialModifiers.Context.enableTE ? "true" : "false";
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "DLC1 available ";
        swapValue = SpecialModifiers.Context.enableDLC1 ? "true" : "false";
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "Cheats ";
        swapValue = string.Empty;
        // One red letter per cheat kind used: M for money, T for teleport, S for shares. The value
        // is left uncoloured so these colours stay visible.
        if (Game.statisticManager.UsedAnyCheat)
        {
            StringBuilder sb = new StringBuilder();
            if (Game.statisticManager.HasCheat(ECheatType.Money))
                sb.Append("M ".SetColor(Color.red));

            if (Game.statisticManager.HasCheat(ECheatType.Teleport))
                sb.Append("T ".SetColor(Color.red));
            if (Game.statisticManager.HasCheat(ECheatType.Shares))
                sb.Append("S ".SetColor(Color.red));

            swapValue = sb.ToString();
        }

        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue);
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "Revision ";
        swapValue = Game.Instance.SaveDataVersion.ToString();
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        pos.x = posX;
        swapRightCaption = "Current node id ";
        swapValue = Game.player.CurrentNodeId.ToString();
        UIHelper.AlignmentRight(captionWidth);
        UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
        UIHelper.AlignmentLeft(valueWidth);
        UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
        pos.y += 22;

        // Adds a blank 22 px gap before the save rows.
        if (SpecialModifiersDebugFlags.Context.showSaveTime)
        {
            DateTime dt = DateTime.Now;

            pos.y += 22;

            DateTime t2 = SaveGameProvider.currentSaveTime;
            // A save time no later than the game's start date counts as no save of that kind, and
            // its row is skipped.
            if (t2 > GameTimeLine.startDate)
            {
                pos.x = posX;
                swapRightCaption = "Current save ";
                // Seconds is the seconds part of the TimeSpan, not the total. For example, a save
                // 2 min 5 s old shows "5 sec".
                swapValue = t2.ToString("HH:mm:ss") + " (" + (dt - t2).Seconds + " sec)";
                UIHelper.AlignmentRight(captionWidth);
                UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
                UIHelper.AlignmentLeft(valueWidth);
                UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
                pos.y += 22;
            }

            t2 = SaveGameProvider.quickSaveTime;
            if (t2 > GameTimeLine.startDate)
            {
                pos.x = posX;
                swapRightCaption = "Quick save ";
                swapValue = t2.ToString("HH:mm:ss") + " (" + (dt - t2).Seconds + " sec)";
                UIHelper.AlignmentRight(captionWidth);
                UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
                UIHelper.AlignmentLeft(valueWidth);
                UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
                pos.y += 22;
            }

            t2 = SaveGameProvider.menuSaveTime;
            if (t2 > GameTimeLine.startDate)
            {
                pos.x = posX;
                swapRightCaption = "Menu save ";
                swapValue = t2.ToString("HH:mm:ss") + " (" + (dt - t2).Seconds + " sec)";
                UIHelper.AlignmentRight(captionWidth);
                UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
                UIHelper.AlignmentLeft(valueWidth);
                UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
                pos.y += 22;
            }

            t2 = SaveGameProvider.userSaveTime;
            if (t2 > GameTimeLine.startDate)
            {
                pos.x = posX;
                swapRightCaption = "User save ";
                swapValue = t2.ToString("HH:mm:ss") + " (" + (dt - t2).Seconds + " sec)";
                UIHelper.AlignmentRight(captionWidth);
                UIHelper.DrawLine(ref pos, swapRightCaption.SetColor(UIHelper.clrCream));
                UIHelper.AlignmentLeft(valueWidth);
                UIHelper.DrawLine(ref pos, swapValue.SetColor(UIHelper.ClrHighlight));
                pos.y += 22;
            }
        }
    }

    public static void DrawStationSceneDebugUI()
    {
        if (!Game.showDebugInfo)
            return;

        // Places the info column two debug-column widths plus 10 px in from the right edge.
        Rect pos = new Rect(Screen.width - UIHelper.DebugColumnWidth - UIHelper.DebugColumnWidth - 10, 80,
                            200, 20);

        DrawGameSessionDebugInfo(pos, UIHelper.DebugColumnWidth, UIHelper.DebugColumnWidth);
        ModelInterpolator.DrawData();

        _guiPos.x = 20;
        _guiPos.y = 120;

        _guiPos.width = buttonWidthBig;
        _guiPos.height = buttonHeightBig;
        float startX = _guiPos.x;

        // DrawDateTimeUI moves _guiPos down by ref. The button column starts where the date
        // controls end.
        DrawDateTimeUI(ref _guiPos);

        _guiPos.x = startX;

        // tmp is a copy, so the menu buttons can step down without touching _guiPos.
        Rect tmp = _guiPos;
        tmp.width = _buttonWidth;

        if (GUI.Button(tmp, "Hide all", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.None;
        }

        // The node-id toggle only exists on the world map. Buttons below it move up by one row
        // elsewhere.
        if (Game.IsWorldMap)
        {
            tmp.y += _buttonHeight;
            if (GUI.Button(tmp, "Show node id", UIHelper.GUIStyleButton))
            {
                Game.showNodeHint = !Game.showNodeHint;
            }
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Npc Area", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.NpcArea;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "History events", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.HistoryEvents;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Economy", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.Economy;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Win game", UIHelper.GUIStyleButton))
        {
            UIManager.instance.GameOverDialog.Show(NUGameOverDialog.EType.Victory);
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Depo", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.Depo;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Arsenal", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.Arsenal;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "AI Trader", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.AiTrader;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "SoundManager", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.SoundManager;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Jail", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.JailInfo;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Person Pool", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.PersonPool;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Quests", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.QuestManager;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Teleport", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.Teleport;
        }

        if (SpecialModifiersDebugFlags.Context.enableLevelByScore)
        {
            tmp.y += _buttonHeight;
            if (GUI.Button(tmp, "Score", UIHelper.GUIStyleButton))
            {
                centralPlaceState = ECentralPlaceInfo.GameLevelByScore;
            }
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "UI Ray-cast Info", UIHelper.GUIStyleButton))
        {
            Game.showUIRaycastingInfo = !Game.showUIRaycastingInfo;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Player info", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.Attutude;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Train info", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.TrainInfo;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Share holders", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.ShareHolders;
        }

        tmp.y += _buttonHeight;
        if (GUI.Button(tmp, "Character", UIHelper.GUIStyleButton))
        {
            centralPlaceState = ECentralPlaceInfo.Character;
        }

        // Both helpers move tmp down by ref, stacking the money and coal buttons under the menu.
        DrawPlayerMoneyButtons(ref tmp);
        DrawCoalButtons(ref tmp);
        tmp.x = startX;
        tmp.y += 100;

        // The backdrop is drawn before the panel so the panel paints on top of it.
        if (centralPlaceState != ECentralPlaceInfo.None)
            DrawBackGround(_backGroundPos);

        switch (centralPlaceState)
        {
            case ECentralPlaceInfo.None:
                break;
            case ECentralPlaceInfo.NpcArea:
                Game.wmNpcManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.HistoryEvents:
                Game.historyEventManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.Economy:
                Game.economyManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.JailInfo:
#if CREATOR || DEVELOPMENT_BUILD
                Game.jailManager.DrawDebugInfo(_centralPanelPos);
#endif
                break;
            case ECentralPlaceInfo.PersonPool:
                Game.personPool.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.QuestManager:
                Game.questManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.Teleport:
                DrawTeleportButtons(_centralPanelPos);
                break;
            case ECentralPlaceInfo.Attutude:
                DrawAttitude(_centralPanelPos);
                break;
            // No button in this method sets this state. It is reached only when centralPlaceState
            // is assigned to it from somewhere else.
            case ECentralPlaceInfo.WorldMapMovement:
                DrawWorldMapSceneDebugUI(_centralPanelPos);
                break;
            case ECentralPlaceInfo.ShareHolders:
                DrawShareHoldersInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.GameLevelByScore:
                DrawGameLevelByScoreInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.SoundManager:
                Game.soundManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.Depo:
                StationDepo.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.Arsenal:
                StationArsenal.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.AiTrader:
                Game.economyManager.aiTraderManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.TrainInfo:
                // The breakage panel needs a user train. This method does not check for one
                // anywhere else.
                if (Train.userTrain != null)
                    Train.userTrain.BreakageManager.DrawDebugInfo(_centralPanelPos);
                break;
            case ECentralPlaceInfo.Character:
                DrawCharacterPanel(_centralPanelPos);
                break;
        }

        tmp.x = startX;
    }

    public static void DrawBackGround(Rect pos)
    {
        Rect tmp = pos;

        GUI.Box(tmp, string.Empty, UIHelper.FontStyleHotKeyTable);
    }

    public static void SrtActor(Character character)
    {
        selectedCharacter = character;
    }


    /// <summary>
    /// Draws inside an 800x600 group, so every rect below is relative to the group origin and is
    /// clipped to it. Every return path must call EndGroup to keep Begin and End paired.
    /// </summary>
    private static void DrawCharacterPanel(Rect rect)
    {
        rect.width = 800;
        rect.height = 600;
        GUI.BeginGroup(rect);
        GUI.Box(new Rect(0, 0, rect.width, rect.height), string.Empty);

        if (Singleton<CharacterManager>.instance == null)
        {
            GUI.EndGroup();
            return;
        }

        List<Character> allCharacters = Singleton<CharacterManager>.instance.Entities();

        for (int i = 0; i < allCharacters.Count; ++i)
        {
            Character ch = allCharacters[i];
            // Character buttons are 26 px apart starting at y 40. Beyond roughly 21 characters
            // they fall outside the 600 px group and are clipped.
            if (GUI.Button(new Rect(10, 40 + i * 26, 150, 25), ch.Name, UIHelper.GUISimpleStyleButton))
            {
                selectedCharacter = ch;
            }
        }

        GUI.Box(new Rect(5, 5, 300, 35), "CURRENT: " + (selectedCharacter == null ? " NOT SELECTED" : selectedCharacter.Name), UIHelper.GUISimpleStyleBox);
        
        const int height = 26;

        // Three columns that move together: the label box, the first button and the second button.
        // AdvanceDrawPos keeps all three on the same row.
        Rect pos = new Rect(170, 40, 200, height);
        Rect buttonRect = new Rect(370, 40, 100, height);
        Rect avdButtonRect = new Rect(480, 40, 100, height);

        if (selectedCharacter != null)
        {
            DrawSkillBox(selectedCharacter.RevolverSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.RifleSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.BowSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.TurretSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.MeleeSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.FixSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.ExtinguishSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.HealSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.SurviveSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.DrivingSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.TradeSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.TntSkill, ref pos, ref buttonRect, ref avdButtonRect, height);
            DrawSkillBox(selectedCharacter.LeadSkill, ref pos, ref buttonRect, ref avdButtonRect, height);

            // An empty row separates skills from attributes.
            AdvanceDrawPos(ref pos, ref buttonRect, ref avdButtonRect, height);

            // The lambdas capture the static selectedCharacter and read it when clicked, not when
            // drawn.
            DrawAttributeBox("Strength", selectedCharacter.Strength, ref pos, ref buttonRect, ref avdButtonRect, height, () => 
            {
                selectedCharacter.Strength++;
            });

            DrawAttributeBox("Agility", selectedCharacter.Agility, ref pos, ref buttonRect, ref avdButtonRect, height, () =>
            {
                selectedCharacter.Agility++;
            });

            DrawAttributeBox("Intellect", selectedCharacter.Intellect, ref pos, ref buttonRect, ref avdButtonRect, height, () =>
            {
                selectedCharacter.Intellect++;
            });

            // Medkit controls appear only when the character has at least one heal skill level.
            // Repair-kit controls follow the same rule with the fix skill.
            if (selectedCharacter.HealSkill.SkillLevel > 0)
            {
                DrawBox("MedKit", "Add 50", selectedCharacter.MedkitHp, ref pos, ref buttonRect, ref avdButtonRect, height, () =>
                {
                    selectedCharacter.MedkitHp += 50;
                });

                DrawBox("MedKit", "Rem 50", selectedCharacter.MedkitHp, ref pos, ref buttonRect, ref avdButtonRect, height, () =>
                {
                    selectedCharacter.MedkitHp -= 50;
                });
            }

            if (selectedCharacter.FixSkill.SkillLevel > 0)
            {
                DrawBox("RepKit", "Add 50", selectedCharacter.RepairKitHp, ref pos, ref buttonRect, ref avdButtonRect, height, () =>
                {
                    selectedCharacter.RepairKitHp += 50;
                });

                DrawBox("RepKit", "Rem 50", selectedCharacter.RepairKitHp, ref pos, ref buttonRect, ref avdButtonRect, height, () =>
                {
                    selectedCharacter.RepairKitHp -= 50;
                });
            }

            if (GUI.Button(new Rect(600, 40, 150, 30), "Add free 100 exp", UIHelper.GUISimpleStyleButton))
            {
                selectedCharacter.GainFreeExperience(100f);
            }

            if (GUI.Button(new Rect(600, 70, 150, 30), "Add level", UIHelper.GUISimpleStyleButton))
            {
                // Grants exactly the experience still missing for the next level. For example, a
                // threshold of 1500 with 1200 current experience grants 300.
                float exp = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(selectedCharacter.Level + 1) - selectedCharacter.Exp;
                selectedCharacter.GainFreeExperience(exp);
            }

            if (GUI.Button(new Rect(600, 100, 150, 30), "Add damage", UIHelper.GUISimpleStyleButton))
            {
                // Same 24% step as the carriage buttons. For example, BaseHp 100 takes 24 damage.
                selectedCharacter.AcceptDamage(selectedCharacter.BaseHp * 0.24f);
            }

            if (GUI.Button(new Rect(600, 130, 150, 30), "KILL", UIHelper.GUISimpleStyleButton))
            {
                selectedCharacter.Kill();
            }

            if (GUI.Button(new Rect(600, 160, 150, 30), "Heal", UIHelper.GUISimpleStyleButton))
            {
                // Heals by the full base HP, which is enough to restore any amount of damage up to
                // that value.
                selectedCharacter.AcceptFix(selectedCharacter.BaseHp);
            }

            if (GUI.Button(new Rect(600, 190, 150, 30), "Evade", UIHelper.GUISimpleStyleButton))
            {
                selectedCharacter.Evade();
            }

            if (GUI.Button(new Rect(600, 220, 150, 30), "Jail", UIHelper.GUISimpleStyleButton))
            {
                // Jailing works on the pool Person found by the character's UID. If there is no
                // match, the click does nothing.
                Person p = Game.personPool.PersonById(selectedCharacter.UID);
                if (p != null)
                {
                    Game.jailManager.ImprisonPerson(p, 50f);
                }
            }


            if (GUI.Button(new Rect(600, 250, 150, 30), "Morale -10", UIHelper.GUISimpleStyleButton))
            {
                selectedCharacter.Morale -= 10.0f;
            }

            if (GUI.Button(new Rect(600, 280, 150, 30), "Morale +10", UIHelper.GUISimpleStyleButton))
            {
                selectedCharacter.Morale += 10.0f;
            }
        }

        GUI.EndGroup();
    }

    /// <summary>
    /// Draws one skill row. The first button grants the experience still missing for the next skill
    /// level, the second a flat 100. The row advances after drawing.
    /// </summary>
    private static void DrawSkillBox(ICommonSkill skill, ref Rect pos, ref Rect buttonRect, ref Rect avdButtonRect, float height)
    {
        GUI.Box(pos, skill.SkillKind + ": " + skill.SkillLevel, UIHelper.GUISimpleStyleBox);
        
        // The gap is computed on every event, but it is only applied when the button is clicked.
        int nextSkillLevlExp = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(skill.SkillLevel + 1);
        float exp = nextSkillLevlExp - skill.AccumulatedExperience;

        if (GUI.Button(new Rect(buttonRect), "+1 lvl", UIHelper.GUISimpleStyleButton))
        {
            skill.GainExperience(exp, false);
        }

        if (GUI.Button(new Rect(avdButtonRect), "+100 exp", UIHelper.GUISimpleStyleButton))
        {
            skill.GainExperience(100, false);
        }

        AdvanceDrawPos(ref pos, ref buttonRect, ref avdButtonRect, height);
    }

    /// <summary>
    /// A generic row with one button. onClick may be null, in which case the button draws but does
    /// nothing.
    /// </summary>
    private static void DrawAttributeBox(string caption, int value, ref Rect pos, ref Rect buttonRect, ref Rect avdButtonRect, float height, Action onClick)
    {
        GUI.Box(pos, caption + " " + value, UIHelper.GUISimpleStyleBox);

        if (GUI.Button(new Rect(buttonRect), "Add +1", UIHelper.GUISimpleStyleButton))
        {
            if (onClick != null)
                onClick();
        }

        AdvanceDrawPos(ref pos, ref buttonRect, ref avdButtonRect, height);
    }

    private static void DrawBox(string caption, string buttonText, float value, ref Rect pos, ref Rect buttonRect, ref Rect avdButtonRect, float height, Action onClick)
    {
        GUI.Box(pos, caption + " " + value, UIHelper.GUISimpleStyleBox);

        if (GUI.Button(new Rect(buttonRect), buttonText, UIHelper.GUISimpleStyleButton))
        {
            if (onClick != null)
                onClick();
        }

        AdvanceDrawPos(ref pos, ref buttonRect, ref avdButtonRect, height);
    }

    private static void AdvanceDrawPos(ref Rect pos, ref Rect buttonRect, ref Rect avdButtonRect, float height)
    {
        // The extra pixel leaves a 1 px gap between rows of the given height.
        pos.y += height + 1;
        buttonRect.y += height + 1;
        avdButtonRect.y += height + 1;
    }



    private static void DrawGameLevelByScoreInfo(Rect pos)
    {
        Game.gameLevel.DrawDebugInfo(pos);
    }

    /// <summary>
    /// Town buttons in columns of ten, each column 130 px wide. Clicking one records the teleport
    /// cheat before moving the player.
    /// </summary>
    private static void DrawTeleportButtons(Rect pos)
    {
        List<WorldMapTown> list = Game.wmNodeManager.TownList;

        // 20 * 6 gives a 120 px button width.
        const int width = buttonSize * 6;

        pos.width = width;
        pos.height = _buttonHeight;

        Rect bg = pos;
        // Sized for three columns and ten rows: (120 + 10) * 3 + 10 = 400 wide, (25 + 10) * 10 =
        // 350 high.
        bg.width = (pos.width + 10) * 3 + 10;
        bg.height = (pos.height + 10) * 10;

        GUI.Box(bg, "Teleport".ToUpper(), UIHelper.GUIStyleBox);

        pos.y += 30;

        pos.x += 20;

        if (!SpecialModifiersDebugFlags.Context.worldMapTest)
            _moveIntoTownAfterTeleport = GUI.Toggle(pos, _moveIntoTownAfterTeleport, "Move into TOWN");

        pos.y += 30;
        float oy = pos.y;

        // The cache is filled only while it is empty, so towns added to TownList later are never
        // listed.
        if (_townNameList.Count == 0)
        {
            _townNameList.Clear();
            foreach (WorldMapTown t in list)
            {
                _townNameList.Add(t.Name);
            }
            _townNameList.Sort();
        }

        for (int i = 0, cnt = _townNameList.Count; i < cnt; ++i)
        {
            // Every tenth town after the first starts a new column back at the top row.
            if (i % 10 == 0 && i != 0)
            {
                pos.x += pos.width + 10;
                pos.y = oy;
            }

            // contentColor is global GUI state. It is saved and restored around each button so
            // later controls are not tinted.
            Color oc = GUI.contentColor;
            GUI.contentColor = Color.yellow;
            if (GUI.Button(pos, _townNameList[i], UIHelper.GUIStyleButton))
            {
                string townName = _townNameList[i];
                int townId = WorldMap.TownIdByName(townName);

                Game.statisticManager.SetCheat(ECheatType.Teleport);
                Game.player.Teleport(townId, _moveIntoTownAfterTeleport);
            }
            GUI.contentColor = oc;

            pos.y += 30;
        }
    }


    /// <summary>
    /// Sets the tender to 50% or 10% of its maximum coal. pos is moved down by ref for the caller.
    /// </summary>
    public static void DrawCoalButtons(ref Rect pos)
    {
        Color oc = GUI.contentColor;
        GUI.contentColor = Color.cyan;

        pos.y += _buttonHeight;
        DrawButtonCoal(pos, 0.5f);

        pos.y += _buttonHeight;
        DrawButtonCoal(pos, 0.1f);
        GUI.contentColor = oc;
    }

    /// <summary>
    /// The two positive amounts are green, the negative one yellow. pos ends one extra row lower
    /// than the last button.
    /// </summary>
    public static void DrawPlayerMoneyButtons(ref Rect pos)
    {
        Color oc = GUI.contentColor;
        GUI.contentColor = Color.green;

        pos.y += _buttonHeight;
        DrawButtonMoney(pos, 500);

        pos.y += _buttonHeight;
        DrawButtonMoney(pos, 100000);

        GUI.contentColor = Color.yellow;
        pos.y += _buttonHeight;
        DrawButtonMoney(pos, -400);

        pos.y += _buttonHeight;
        GUI.contentColor = oc;
    }

    static private void DrawButtonMoney(Rect pos, float val)
    {
        // Any value that is not positive gets a "-" prefix, and the amount itself is shown without
        // its sign.
        string sign = val > 0 ? "+" : "-";
        if (GUI.Button(pos, sign + UIHelper.MoneyToString(Mathf.Abs(val)), UIHelper.GUIStyleButton))
        {
            // The cheat is recorded before the money changes, so the session's "Cheats" row
            // reflects it.
            Game.statisticManager.SetCheat(ECheatType.Money);
            Game.player.ChangeMoney(val);
        }
    }

    static private void DrawButtonCoal(Rect pos, float val)
    {
        if (GUI.Button(pos, "COAL " + UIHelper.PercentToString(val), UIHelper.GUIStyleButton))
        {
            // Coal is set outright, not added. For example, 0.1 with a 2000 maximum gives 200. Map
            // captions and the UI are refreshed because they show values that depend on coal.
            Train.userTrain.Tender.CoalMass = Train.userTrain.Tender.CoalMaxMass * val;
            Game.wmNodeManager.UpdateAllCaptionState(Game.player.CurrentNodeId);
            UIManager.instance.UpdateUI();
        }
    }


    static private void DrawShareHoldersInfo(Rect pos)
    {
#if CREATOR || DEVELOPMENT_BUILD
        Game.economyManager.shareManager.DrawDebugInfo(pos);
#endif
    }

    /// <summary>
    /// Returns one display line each for OS, device model, RAM, GPU, video memory and screen, in
    /// that order.
    /// </summary>
    public static List<string> GetHardWareInfo()
    {
        List<string> lst = new List<string>();

        string opSys = "OS:  " + SystemInfo.operatingSystem + ", " +
                       SystemInfo.deviceType + ", [" + SystemInfo.processorCount + "] core(s)";

        lst.Add(opSys);

        string deviceModel = "CPU: " + SystemInfo.deviceModel;

        lst.Add(deviceModel);

        string ram = "RAM: " + SystemInfo.systemMemorySize + " MB";

        lst.Add(ram);

        string gpu = "GPU: " + SystemInfo.graphicsDeviceName + ", "
                     + SystemInfo.graphicsDeviceType + ", shaderLevel " + SystemInfo.graphicsShaderLevel;
        lst.Add(gpu);

        string vidMem = "GPU: " + SystemInfo.graphicsMemorySize + " MB";
        lst.Add(vidMem);

        string srcRes = Screen.width + "x" + Screen.height;
        // Full screen reports the current resolution. Windowed mode reports the same plus the
        // window size in brackets.
        string scr = Screen.fullScreen ? srcRes : Screen.currentResolution.ToString();
        string resOut = "SCR: " + scr + ", DPI: " + Screen.dpi;

        if (!Screen.fullScreen)
            resOut += " [window size: " + srcRes + "]";

        lst.Add(resOut);

        return lst;
    }

    private static void DrawAttitude(Rect pos)
    {
        pos.x += 100;
        pos.y += 100;
        // The offset is applied before the null check, but pos is a copy, so returning early has
        // no effect on the caller.
        if (Game.player == null)
            return;

        float startX = pos.x + 10;

        pos.width = 280;
        pos.height = 280;

        DrawBackGround(pos);

        pos.width = 200;
        pos.height = 20;
        pos.x = startX;

        pos.y += 20;
        GUI.Label(pos, "ATTITUDE TO HERO");
        pos.y += 20;

        pos.width = 130;

        // The current town's organisation may be missing, and its row is skipped when it is. The
        // other four are looked up by fixed names and used without a null check.
        Organization po = Game.orgManager.OrgByName(Game.player.CurrentTownName);
        Organization us = Game.orgManager.OrgByName("U.S.");
        Organization cs = Game.orgManager.OrgByName("C.S.");
        Organization indians = Game.orgManager.OrgByName("Indians");
        Organization bandits = Game.orgManager.OrgByName("Bandits");

        if (po != null)
        {
            pos.x = startX;
            // The slider value is written back with SetAttitude on every GUI event, even when the
            // user has not moved it.
            po.SetAttitude(DrawFraction(ref pos, po.Name, po.Attitude(0)));
        }

        pos.x = startX;
        us.SetAttitude(DrawFraction(ref pos,  us.LocalizedFullName, us.Attitude(0)));

        pos.x = startX;
        cs.SetAttitude(DrawFraction(ref pos,  cs.LocalizedFullName, cs.Attitude(0)));

        pos.x = startX;
        bandits.SetAttitude(DrawFraction(ref pos,  bandits.LocalizedFullName, bandits.Attitude(0)));

        pos.x = startX;
        indians.SetAttitude(DrawFraction(ref pos, indians.LocalizedFullName, indians.Attitude(0)));
    }


    /// <summary>
    /// Draws a label, then a slider 135 px to the right and 10 px lower, and returns the slider
    /// value in -1..1. The label shows it as a percentage, so 0.35 reads "35". pos advances 20 px
    /// per row.
    /// </summary>
    static private float DrawFraction(ref Rect pos, string name, float v)
    {
        pos.y += 10;
        GUI.Label(pos, name + " " + (v * 100.0f).ToString("0"));
        pos.x += 135;
        pos.y += 10;
        v = GUI.HorizontalSlider(pos, v, -1.0f, 1.0f);

        return v;
    }

    private static void DrawDateTimeUI(ref Rect pos)
    {
        const int height = 30;
        pos.width = 300;

        // Each button starts a "QuickGame" with default difficulties and repeats the call until
        // NewGame returns non-null. The two buttons differ only in the boolean passed.
        if (GUI.Button(new Rect(pos.x, pos.y, 45, pos.height), "NG", UIHelper.GUIStyleButton))
        {
            while (Game.NewGame("QuickGame", new Difficulties(), true) == null)
            { }
        }

        if (GUI.Button(new Rect(pos.x + 50, pos.y, 50, pos.height), "NSG", UIHelper.GUIStyleButton))
        {
            while (Game.NewGame("QuickGame", new Difficulties(), false) == null)
            { }
        }

        Color oc = GUI.contentColor;
        GUI.contentColor = Color.cyan;
        pos.y += height;

        float startX = pos.x;
        if (GUI.Button(new Rect(pos.x, pos.y, 40, pos.height), "+D", UIHelper.GUIStyleButton)) //+Day
        {
            Game.timeLine.AddDays(1f);
            // FirstTimeUpdate runs right after the jump and before the top panel refresh, so the
            // panel shows the new date. The same order is used for all three buttons.
            Game.timeLine.FirstTimeUpdate();

            UIManager.instance.PanelTop.UpdateInfo();
            UIManager.instance.PanelTop.UpdateTime(true);
        }

        pos.x += 45;
        if (GUI.Button(new Rect(pos.x, pos.y, 40, pos.height), "+W", UIHelper.GUIStyleButton)) //+Week
        {
            Game.timeLine.AddDays(MathHelper.CnvWeekToDays);
            Game.timeLine.FirstTimeUpdate();

            UIManager.instance.PanelTop.UpdateInfo();
            UIManager.instance.PanelTop.UpdateTime(true);
        }

        pos.x += 45;
        if (GUI.Button(new Rect(pos.x, pos.y, 40, pos.height), "+M", UIHelper.GUIStyleButton)) //+Month
        {
            Game.timeLine.AddDays(MathHelper.CnvMonthToDays);
            Game.timeLine.FirstTimeUpdate();

            UIManager.instance.PanelTop.UpdateInfo();
            UIManager.instance.PanelTop.UpdateTime(true);
        }

        pos.y += 35;
        pos.x = startX;

        GUI.contentColor = oc;

        pos.width = 120;
        // Same change threshold as the mission slider, so only real drags write DayTime01.
        float t = GUI.HorizontalSlider(pos, Game.timeLine.DayTime01, 0f, 1f);
        if (Mathf.Abs(t - Game.timeLine.DayTime01) > 0.001f)
        {
            Game.timeLine.DayTime01 = t;
        }

        pos.y += height;
    }

    /// <summary>
    /// A boxed row with the caption on the left and the value on the right. Callers set X and Y and
    /// must step Y themselves between Draw calls.
    /// </summary>
    public class TextLine2
    {
        private const float _width = 300;

        public float X;

        public float Y;

        private Rect _pos;

        public void Draw(string caption, string value)
        {
            Rect textRect = new Rect(X, Y, UIDebugPanel.TextLine2._width, 25);

            // The backing box starts 10 px left of the text and is 2 px shorter, which keeps the
            // text inside it.
            _pos.x = textRect.x - 10;
            _pos.y = textRect.y + 1;
            _pos.width = 310;
            _pos.height = textRect.height - 2;

            GUI.Box(_pos, string.Empty);

            // These alignments change the shared GUI.skin label style. After Draw, labels stay
            // right-aligned until something resets them.
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            GUI.Label(textRect, caption);

            // Moves the right-aligned value 20 px left of the caption rect's right edge.
            textRect.x += -20;
            textRect.width = UIDebugPanel.TextLine2._width;

            GUI.skin.label.alignment = TextAnchor.MiddleRight;
            GUI.Label(textRect, value);
        }
    }

    public static void DrawWorldMapSceneDebugUI(Rect pos)
    {
        // Needs the node manager, the world map scene and the player. If any is missing, nothing
        // is drawn.
        if (Game.wmNodeManager == null || BaseGameScene<WorldMapScene>.instance == null || Game.player == null)
            return;

        _guiPos.x = pos.x;
        _guiPos.y = pos.y;

        _guiPos.width = 120;
        _guiPos.height = 30;

        _guiPos.y += 10;
        _guiPos.x += 10;

        UIDebugPanel.TextLine2 t = new UIDebugPanel.TextLine2();
        t.X = _guiPos.x;
        t.Y = _guiPos.y;
        WorldMapNode node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
        // Only real towns supply a name. Other nodes show just the id.
        string townName = node.IsRealTown ? node.Town.Name : string.Empty;

        t.Draw("Current node:", Game.player.CurrentNodeId.ToString(string.Empty) + " " +  townName);

        t.Y += 20;

        // Without a WorldMap instance, only the current-node line is drawn.
        if (WorldMap.instance == null)
            return;

        WorldMapRoute route = WorldMap.instance.Route;
        

        if (route != null)
        {
            t.Draw("Current route:", route.ToString());
            t.Y += 20;

            t.Draw("Current way ID:", route.CurrentNodeID + string.Empty);

            // The spline line appears only while the route has a current spline. It shows the
            // parent and target ids and the cached t to one decimal place.
            Spline spline = route.CurrentSpline;
            if (spline != null)
            {
                t.Y += 20;
                t.Draw("Current spline p: " + spline.parentId + " d: " + spline.targetId + " t: ", spline.cacheT.ToString("0.0"));
            }
        }

        t.Y += 20;
        t.Draw("Player COAL: ", UIHelper.ExtendedMassToString(Train.userTrain.Tender.CoalMass));

        t.Y += 20;
        t.Draw("Max distance: ", UIHelper.ExtendedDistanceToString(Train.userTrain.MaxPosibleDistance));
    }
}
