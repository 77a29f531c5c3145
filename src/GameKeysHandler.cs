/*
 * Turns IMGUI key events into game commands. Two tables map key codes to actions: a normal set,
 * and a debug set that is consulted only while debug tools are enabled. The static constructor
 * fills both once from the bindings in SpecialModifiersGUI.Context, so later changes to the
 * bindings take effect only if InitKeysActions runs again. HandleKeys receives each event, and an
 * action fires on key release after a press. Actions are held back while a dimmer or a text-entry
 * dialog is up, except for Escape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameKeysHandler
{
    /// <summary>
    /// Fires its action once per press-and-release pair. KeyDown arms it, and only a KeyUp seen
    /// while armed runs the action, so a release whose press was filtered out does nothing.
    /// </summary>
    private class KeyAction
    {
        private bool _isPressed;
        private Action _action;

        public KeyAction(Action action)
        {
            _action = action;
        }

        public void ChangeState(EventType eventType)
        {
            // Repeated KeyDown events only keep the flag set, so holding a key still fires the
            // action once, on release.
            if (eventType == EventType.KeyDown)
            {
                _isPressed = true;
            }
            else if (eventType == EventType.KeyUp && _isPressed)
            {
                _isPressed = false;
                _action();
            }
        }
    }

    /// <summary>
    /// Keyed by the int value of the KeyCode. If two bindings share a key, the later assignment in
    /// InitKeysActions replaces the earlier one.
    /// </summary>
    private static Dictionary<int, KeyAction> _keys;
    private static Dictionary<int, KeyAction> _debugKeys;

    static GameKeysHandler()
    {
        _keys = new Dictionary<int, KeyAction>();
        _debugKeys = new Dictionary<int, KeyAction>();
        InitKeysActions();
    }

    public static void HandleKeys(Event ev)
    {
        if (ev == null || !ev.isKey)
        {
            return;
        }

        // While a dimmer is active, only Escape reaches the normal table. The debug table is not
        // gated by the dimmer.
        if (!NUDimmer.Activated() || ev.keyCode == KeyCode.Escape)
        {
            ChangeKeyState(_keys, ev);
        }

        // A key bound in both tables drives both actions for the same event.
        if (SpecialModifiers.Context.enableDebugTools)
        {
            ChangeKeyState(_debugKeys, ev);
        }
    }

    private static void ChangeKeyState(Dictionary<int, KeyAction> keys, Event ev)
    {
        KeyAction action;
        if (keys.TryGetValue((int)ev.keyCode, out action))
        {
            // Escape still gets through while a text or goods dialog is open. Every other key is
            // kept from acting while those dialogs are up.
            if ((!InputFieldOnScreen() || ev.keyCode == KeyCode.Escape))
            {
                action.ChangeState(ev.type);
            }
        }
    }

    private static bool InputFieldOnScreen()
    {
        // IsAlive is checked first, so UIManager.instance is only read when IsAlive is true.
        return UIManager.IsAlive && (UIManager.instance.GetTextDialog.IsActive || UIManager.instance.MoveGoodsDialog.IsActive);
    }

    private static void InitKeysActions()
    {
        var specialModifiersGUIContext = SpecialModifiersGUI.Context;

        // Clearing first means a rerun rebuilds both tables from the current bindings instead of
        // mixing old and new entries.
        _keys.Clear();

        _keys[(int)specialModifiersGUIContext.showHelp] = new KeyAction(KeyHelp);
        _keys[(int)specialModifiersGUIContext.quickSave] = new KeyAction(KeyQuickSave);
        _keys[(int)specialModifiersGUIContext.quickLoad] = new KeyAction(KeyQuickLoad);
        _keys[(int)specialModifiersGUIContext.escapeButton] = new KeyAction(KeyEscape);
        _keys[(int)specialModifiersGUIContext.pauseButton] = new KeyAction(KeyPause);
        _keys[(int)specialModifiersGUIContext.showHPBarsButton] = new KeyAction(KeyShowHpLables);
        _keys[(int)specialModifiersGUIContext.showHPLabelsButton] = new KeyAction(KeyShowDamageNumbers);
        _keys[(int)specialModifiersGUIContext.showUiButton] = new KeyAction(KeyShowUI);
        _keys[(int)specialModifiersGUIContext.enterOrExitLocation] = new KeyAction(KeyEnterExitLocation);
        _keys[(int)specialModifiersGUIContext.stationModeButtonClickLeft] = new KeyAction(StationModeButtonClickLeft);
        _keys[(int)specialModifiersGUIContext.stationModeButtonClickRight] = new KeyAction(StationModeButtonClickRight);

        _debugKeys.Clear();

        _debugKeys[(int)specialModifiersGUIContext.timeSpeedUp] = new KeyAction(KeyTimeUp);
        _debugKeys[(int)specialModifiersGUIContext.timeSlowDown] = new KeyAction(KeyTimeDown);
        _debugKeys[(int)specialModifiersGUIContext.showBoundinBoxButton] = new KeyAction(KeyShowBoundingBoxes);
        _debugKeys[(int)specialModifiersGUIContext.showDebugInformaionButton] = new KeyAction(KeyShowDebugInformation);
        _debugKeys[(int)specialModifiersGUIContext.showTrainEngineStatButton] = new KeyAction(KeyShowTrainEngineStats);
        _debugKeys[(int)specialModifiersGUIContext.showCustomLog] = new KeyAction(KeyShowCustomLog);
        _debugKeys[(int)specialModifiersGUIContext.skipInfoMessage] = new KeyAction(KeySkipInfoMessage);
    }

    /// <summary>
    /// Both station-mode handlers act only at a real station, with no dimmer showing and no
    /// carriage being dragged.
    /// </summary>
    private static void StationModeButtonClickLeft()
    {
        if (Game.IsStation && !UIManager.instance.Dimmer.isActiveAndEnabled && 
            StationSceneController.instance.IsRealStation && !StationCarriageViewManager.Instance.SomeCarriageIsDragging)
        {
            UIManager.instance.PanelTop.stationButtonsPanel.OnClickLeftButton();
        }
    }

    private static void StationModeButtonClickRight()
    {
        if (Game.IsStation && !UIManager.instance.Dimmer.isActiveAndEnabled && 
            StationSceneController.instance.IsRealStation && !StationCarriageViewManager.Instance.SomeCarriageIsDragging)
        {
            UIManager.instance.PanelTop.stationButtonsPanel.OnClickRightButton();
        }
    }

    private static void KeyShowCustomLog()
    {
        Game.showCustomLog = !Game.showCustomLog;
    }

    private static void KeySkipInfoMessage()
    {
    }

    private static void KeyShowTrainEngineStats()
    {
        Game.showTrainEngineStat = !Game.showTrainEngineStat;
    }

    private static void KeyShowDebugInformation()
    {
        Game.showDebugInfo = !Game.showDebugInfo;
    }

    private static void KeyShowBoundingBoxes()
    {
        BoundBox.isShowing = !BoundBox.isShowing;
    }

    private static void KeyTimeDown()
    {
        Game.TimeSpeedUp(false);
    }

    private static void KeyTimeUp()
    {
        Game.TimeSpeedUp(true);
    }

    private static void KeyEnterExitLocation()
    {
        // While the worldMapTest debug flag is set, this key does nothing.
        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            return;
        }
        
        WorldMap.EnterWorldMapOrTown();
    }

    private static void KeyShowUI()
    {
        UIManager.instance.ShowUIToggle();
    }

    private static void KeyShowDamageNumbers()
    {
        Game.showDamageNumbers = !Game.showDamageNumbers;
    }

    private static void KeyShowHpLables()
    {
        Game.showHPLabels = !Game.showHPLabels;
    }

    /// <summary>
    /// Toggles pause only while action pause is enabled and the game is in action mode; otherwise
    /// the key is ignored.
    /// </summary>
    private static void KeyPause()
    {
        if (Game.enableActionPause && Game.IsAction)
        {
            if (Game.IsPaused)
            {
                Game.Resume(false);
            }
            else
            {
                Game.Pause();
            }
        }
    }

    private static void KeyEscape()
    {
        // Escape is ignored on the credits screen and while the game-over newspaper is active in
        // the hierarchy.
        if (NUCreditsOver.IsActive || (UIManager.IsAlive && UIManager.instance.NewspaperGameOver.gameObject.activeInHierarchy))
        {
            return;
        }

        // With a dimmer up, Escape closes the top dialog only if that dialog shows a close button
        // or is the main menu. Any other dialog stays open.
        if (NUDimmer.Activated())
        {
            var top = NUDimmer.Top();
            if (top == null)
            {
                return;
            }

            if (top.CloseButtonShown || top is NUMainMenuDialog)
            {
                top.OnCloseButtonClicked();
            }
        }
        else if (WorldMap.instance == null || !WorldMap.instance.IsTrainMoving)
        {
            // With no dimmer, Escape opens the main menu unless the train is moving on the world
            // map. A missing WorldMap.instance counts as not moving.
            UIManager.instance.MainMenuDialog.Show(true);
        }
    }

    private static void KeyHelp()
    {
        UIManager.instance.HotKeys.Show(true);
    }

    private static void KeyQuickSave()
    {
        // Quick save and quick load both do nothing when the player's difficulty flags include
        // NoSaves.
        if ((Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0)
        {
            return;
        }

        // && binds tighter than ||, so this reads IsStation || (IsWorldMap && the train is
        // stopped). Saving is therefore allowed at any station or on a stationary world map.
        if (Game.IsStation || Game.IsWorldMap && !WorldMap.instance.IsTrainMoving)
        {
            SaveGameProvider.Slot slot = SaveGameProvider.AllocateSlot(Game.Instance.gameGuid, ESaveType.Quick);
            Game.player.SaveProgress(slot, false, NUSaveLoadDialog2.DefaultSlotDesc(), false);
        }
    }

    private static void KeyQuickLoad()
    {
        if ((Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0)
        {
            return;
        }

        // With visibleGameSessions set, the current session's guid is passed to FindSlot;
        // otherwise the guid passed is null.
        string gameGuid = SpecialModifiersDebugFlags.Context.visibleGameSessions ? Game.Instance.gameGuid : null;
        SaveGameProvider.Slot slot = SaveGameProvider.FindSlot(gameGuid, ESaveType.Quick);
        // Nothing happens when FindSlot returns no slot.
        if (slot != null)
        {
            Game.LoadGame(slot);
        }
    }
}
