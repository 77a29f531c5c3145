/*
 * Ends a game session with one of six outcomes. Show records the outcome, starts the game-over
 * music and mutes other sound, keeping the previous sound setting for RestoreSoundOn. The two
 * victory outcomes save the win, free the current and menu/crash save slots and fade out into the
 * newspaper game-over screen without showing this dialog. Every other outcome fills the caption,
 * text and picture and shows the dialog. OnButtonClicked closes it and restores sound, and only
 * for non-victory outcomes it also ends the game through Game.Over and reapplies options.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

public class NUGameOverDialog : NUDialog<NUGameOverDialog>
{
    public enum EType
    {
        GiveUp,
        WalterKilled,
        Victory,
        Defeat,
        DLC1Victory,
        DLC1Defeat,
    }

    public Image picture;
    public Text infoText;
    public Text datesText;
    public Text buttonText;
    /// <summary>
    /// Indexed by the numeric EType value, from 0 for GiveUp to 5 for DLC1Defeat. Each defeat-type
    /// outcome needs an entry at its index, so DLC1Defeat needs at least six sprites.
    /// </summary>
    public Sprite[] sprites;
    public SoundDesc music;

    private EType _type;
    /// <summary>
    /// Holds the sound setting captured in Show before muting. RestoreSoundOn writes it back, so it
    /// only holds a real value after Show has run.
    /// </summary>
    private bool _soundOnSave;

    public void RestoreSoundOn()
    {
        SoundManager.SoundOn = _soundOnSave;
    }

    public void Show(EType type)
    {
        _type = type;
        CloseButtonShown = false;
        Game.soundManager.PlayMusicTrack(music);
        // The current setting has to be read before the next line turns sound off. Read
        // afterwards, RestoreSoundOn would bring back the muted state.
        _soundOnSave = SoundManager.SoundOn;
        SoundManager.SoundOn = false;
        if (_type == EType.Victory)
        {
            SpecialModifiersContext ctx = SpecialModifiers.Context;
            // Only the first scoreboard marked OnVictory is recorded, because the break stops the
            // loop there. The day mark is set on the copy, so the context's own board keeps its
            // dayMark.
            for (int i = 0; i < ctx.scoreBoards.Length; i++)
            {
                ScoreBoard sb = ctx.scoreBoards[i];
                if (sb.markType == ScoreBoard.EMarkType.OnVictory)
                {
                    ScoreBoard boardCopy = new ScoreBoard(sb);
                    boardCopy.dayMark = Game.timeLine.GameDays;
                    Game.player.AddScoreRecord(boardCopy);
                    break;
                }
            }

            Game.Instance.GameProgress = EGameProgress.CampaignWon;

            SALManager.UnlockAchievement(EAchievement.QUESTS_WIN_THE_GAME);

            Game.EndCampaign();

            UIManager.instance.InfoPanel.Clear();

            NUDimmer dimmer = UIManager.instance.Dimmer;

            // The newspaper game-over screen's Show is passed as the fade-out's completion
            // callback.
            NUDimmer.FadeOut(0.1f, UIManager.instance.NewspaperGameOver.Show);

            Game.SaveVictory();

            SaveGameProvider.FreeSlot(SaveGameProvider.FindSlot(ESaveType.Current));
            SaveGameProvider.FreeSlot(SaveGameProvider.FindSlot(ESaveType.MenuAndCrash));
        }
		else if (_type == EType.DLC1Victory)
		{
			Game.Instance.GameProgress = EGameProgress.DLC1Won;

			NUDimmer dimmer = UIManager.instance.Dimmer;

			NUDimmer.FadeOut(0.1f, UIManager.instance.NewspaperGameOver.Show);

			Game.SaveDLC1Victory();

			SaveGameProvider.FreeSlot(SaveGameProvider.FindSlot(ESaveType.Current));
			SaveGameProvider.FreeSlot(SaveGameProvider.FindSlot(ESaveType.MenuAndCrash));
		}
		else
        {
            buttonText.text = "Game Over".Localize();
            // Every non-victory outcome deletes the menu save slot. With the NoSaves hardcore flag
            // set, the autosave slot is deleted too.
            SaveGameProvider.DeleteMenuSaveSlot();
            if ((Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0)
            {
                SaveGameProvider.DeleteAutoSaveSlot();
            }
            switch (_type)
            {
                case EType.GiveUp:
                    SetDialogLocalizedCaption("Give Up".Localize());
                    infoText.text = ("Instead of convincing the other shareholdings, Walter returned  " +
                                     "to Europe. There he lived a long and comfortable life, " +
                                     "but the same can not be said for the thousands of " +
                                     "Native Americans killed in order to develop the " +
                                     "unnecessarily long railroad route...").Localize();
                    break;
                case EType.WalterKilled:
                    SetDialogLocalizedCaption("Killed".Localize());
                    // The long story text is used only while the main campaign is in progress. In
                    // any other progress state the short line is shown.
                    if (Game.Instance.GameProgress == EGameProgress.PlayingCampaign)
                    {
                        infoText.text = ("Walter has been killed in action. " +
                                         "The only man who could have changed the railroad " +
                                         "route is now dead, and soon thousands of Native " +
                                         "Americans will join him. Your siblings attend your " +
                                         "funeral with great sorrow, wishing that you " +
                                         "had never returned from Europe.").Localize();
                    }
                    else
                    {
                        infoText.text = "Killed in action".Localize();
                    }
                    // The placeholder is replaced with the in-game year. For example, a current
                    // date in 1869 gives '1835 - 1869'.
                    datesText.text = "1835 - {year}";
                    datesText.text = datesText.text.Replace("{year}", Game.timeLine.Date.Year.ToString(string.Empty));
                    break;
                case EType.Defeat:
                    SetDialogLocalizedCaption("Fail to get 51%".Localize());
                    infoText.text = ("Walter was unable to gather enough shareholders " +
                                     "and gain the majority vote on time. " +
                                     "The new railroad will cost the lives of thousands of " +
                                     "Native Americans. " +
                                     "It is painful knowing that he not only failed them " +
                                     "but his father as well...").Localize();
                    break;
                case EType.DLC1Defeat:
                    SetDialogLocalizedCaption("DLC1Defeat_title".Localize(ELCategory.DLC1));
                    infoText.text = "DLC1Defeat_info".Localize(ELCategory.DLC1);
                    break;
            }
            // Only WalterKilled shows the dates line. Other outcomes hide it, so dates from an
            // earlier death do not stay visible.
            datesText.gameObject.SetActive(type == EType.WalterKilled);
            picture.sprite = sprites[(int)type];
            // Only this non-victory branch makes the dialog itself visible.
            Show(true);
        }
    }

    public void OnButtonClicked()
    {
        Show(false);
        RestoreSoundOn();
        // Victory outcomes return here after the dialog is hidden and sound restored, without
        // calling Game.Over or Options.Apply.
        if (_type == EType.Victory || _type == EType.DLC1Victory)
        {
            return;
        }

        Game.Over();
        Options.Apply();
    }
}
