/*
 * Runs the in-game pause menu. Its button labels are localized on every show and again whenever
 * the localization helper reports a change. Show does nothing at all in the main menu, and before
 * showing it enables or disables Save and Load for the current scene type. The handlers close the
 * menu, open the save/load or options dialogs, or leave the session. In the action scene, leaving
 * asks for confirmation first and warns that progress will be lost.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class NUMainMenuDialog : NUDialog<NUMainMenuDialog>, ILocalized
{
    public Button btnResume;
    public Button btnSave;
    public Button btnLoad;
    public Button btnOptions;
    public Button btnExitToMenu;
    public Button btnExitGame;

	public Text txtResume; 
	public Text txtSave;
	public Text txtLoad;
	public Text txtOptions;
	public Text txtExitToMenu;
	public Text txtExitGame;
    
    public void Awake()
    {
        // Registration here is paired with the unregistration in OnDestroy. The close button is
        // routed to Show(false).
        LocalizationHelper.RegisterLocalized(this);
        OnClose = OnCloseClicked;
    }

    protected override DialogCustomize Customize()
    {
        return new DialogCustomize("Game Menu".Localize());
    }

    public override void Show(bool show = true)
    {
        // Inside the main menu both showing and hiding are ignored.
        if(Game.IsMainMenu)
            return;
        
        if (show)
        {
            UpdateInfo();
        }

        base.Show(show);
    }

    public void OnCloseClicked()
    {
        Show(false);
    }

    /// <summary>
    /// Save is allowed on the world map and at stations unless the NoSaves bit is set in the
    /// player's difficulty flags. In the action scene Save is disabled and Load is left as it was.
    /// Other scene types change neither button.
    /// </summary>
    private void UpdateInfo()
    {
        LocalizationChanged();
        
        switch (Game.SceneType)
        {
            case ESceneType.WorldMap:
                btnSave.interactable = ((Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) == 0);
                btnLoad.interactable = true;
                break;
            case ESceneType.Station:
                btnSave.interactable = ((Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) == 0);
                btnLoad.interactable = true;
                break;
            case ESceneType.Action:
                btnSave.interactable = false;
                break;
        }
    }

    public void OnClickButtonResume()
    {
        Show(false);
    }

    public void OnClickButtonSave()
    {
        Show(false); //Have to Close this Dialog, cause OnSaveGame waits for a MAP, which is covered with this dialog
		UIManager.instance.SaveLoadDialog.Show(NUSaveLoadDialog2.EMode.Save);
    }

    public void OnClickButtonLoad()
    {
        // The menu stays open under the load dialog and closes only when the callback reports a
        // true result.
        UIManager.instance.SaveLoadDialog.Show(NUSaveLoadDialog2.EMode.Load, (result, value) =>
        {
            if(result)
                Show(false);
        });
    }

    public void OnClickButtonOptions()
    {
        UIManager.instance.GameOptionsDialog2.Show(2/*MENU mode*/);
    }

    public void OnClickButtonExitToMenu()
    {
        // The world map and stations save before ending the session with Game.Over(true). The
        // action scene ends with Game.Over(false) and no save, and only after confirmation. Any
        // scene type not listed throws.
        switch (Game.sceneType)
        {
            case ESceneType.MainMenu:
                break;
            case ESceneType.WorldMap:
                Game.SaveBeforeMainMenu();
                Game.Over(true);
                break;
            case ESceneType.Station:
                // An open depot session is completed and the mode is switched to CrewManager
                // before saving, so the save is taken outside depot mode.
                if( Station.Instance.StationMode == EStationMode.Depot)
                {
                    Station.Instance.CompleteDepotSession(true);
                    Station.Instance.StationMode = EStationMode.CrewManager;
                }
                Game.SaveBeforeMainMenu();
                Game.Over(true);
                break;
            case ESceneType.Action:
                var exitToMenuTextBuilder = new System.Text.StringBuilder("All your progress will be lost.".Localize());
                string exitToMenuCaption = "Exit Main menu".Localize();
                exitToMenuTextBuilder.Append("\n\n");
                exitToMenuTextBuilder.Append("Are you sure you want back to MainMenu?".Localize());
                string yesString = "Yes".Localize();
                string noString = "No".Localize();
                UIManager.instance.EscapeInfoDialog.Show(exitToMenuCaption, null,
                    exitToMenuTextBuilder.ToString(), yesString, noString, null, (yes, value) =>
                    {
                        // The callback runs for either answer. Game.Over is reached only when yes
                        // is set and value is 1.
                        if (yes && value == 1)
                        {
                            Game.Over(false);
                        }
                    });
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void OnClickButtonExitGame()
    {
        var exitGameTextBuilder = new System.Text.StringBuilder();
        // Only the action scene prefixes the warning that progress will be lost. That matches the
        // callback below, which skips the save there.
        if (Game.IsAction)
        {
            exitGameTextBuilder.Append("All your progress will be lost.".Localize());
            exitGameTextBuilder.Append("\n\n");
        }
        string exitGameCaption = "Exit Game".Localize();
        exitGameTextBuilder.Append("Are you sure you want to exit the game?".Localize());
        string yesString = "Yes".Localize();
        string noString = "No".Localize();
        UIManager.instance.EscapeInfoDialog.Show(exitGameCaption, null, exitGameTextBuilder.ToString(),
            yesString, noString, null, (yes, value) =>
            {
                if (yes && value == 1)
                {
                    if (!Game.IsAction)
                    {
                        Game.SaveBeforeMainMenu();
                    }
                    Game.Exit();
                }
            });

	}

	public void LocalizationChanged()
	{
		Caption = "Game Menu".Localize();
		txtResume.text = "Resume".Localize();
		txtSave.text = "Save".Localize();
		txtLoad.text = "Load".Localize();
		txtOptions.text = "Options".Localize();
		txtExitToMenu.text = "Exit to Main menu".Localize();
		txtExitGame.text = "Exit game".Localize();
	}

    [UsedImplicitly]
    void OnDestroy()
    {
        LocalizationHelper.UnregisterLocalized(this);
    }
}
