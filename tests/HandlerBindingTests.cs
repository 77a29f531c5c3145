/*
 * Two scripted sessions are played once, in the one-time setup, and their whole text output is
 * kept in fields that the tests then search. The first session starts a new game with its own data
 * directory, which lets a test also check the save file on disk. The second session covers the
 * bank dialog and the world-map route dialog in a single run. Tests cut the output at a command's
 * echoed "> " line so that a check applies only before or after that step, and they read the
 * fields, so they rely on NUnit running the setup first.
 */
using System;
using System.Linq;
using NUnit.Framework;

// Handlers that the views bind as the editor did: the new game's difficulty settings (the settings button, the No saves
// option's toggle: the hardcore game's menu refuses Save, and the hero's death in the road fight ends the game and
// deletes its save), the finances dialog's deposit and credit (their slider buttons and deal buttons; the debug panel's
// bank button opens it) and the world-map route's coal-consumption slider.
[TestFixture]
public class HandlerBindingTests
{
    /// <summary>
    /// U prefixes every UI path under the root. N, D and C each start with "click " and add the
    /// new-game dialog, the bank's deposit block and its credit block, so a child name appended to
    /// them forms a whole command.
    /// </summary>
    const string U = "UIManager/NURoot/";
    const string N = "click " + U + "NUNewGameDialog3(Clone)/";
    const string D = "click " + U + "NUBank(Clone)/currentBankGO/depositRootGO/";
    const string C = "click " + U + "NUBank(Clone)/currentBankGO/creditRootGO/";
    /// <summary>
    /// Slider is kept as one whole command because the coal test finds its echo in the output and
    /// splits the output there.
    /// </summary>
    const string Slider = "set " + U + "UIWorldMapRouteDialog(Clone)/coalConsumptionSlider 0.7";

    /// <summary>
    /// Set once by Play and only read by the tests; hardcoreData is kept for the save-file check on
    /// the first session's directory.
    /// </summary>
    string hardcoreData, newGame, finances;

    [OneTimeSetUp]
    public void Play()
    {
        hardcoreData = GameRun.NewDataDir();
        // The No saves toggle comes before the two mainButton clicks that start the game. The look
        // right after Save lets the test show that no Save Game dialog opened. After the
        // road-fight steps, the debug panel kills the Hero, and the last look captures the
        // game-over dialog.
        newGame = GameRun.Play(hardcoreData, new[] { "run 3", "click newGameButton", "run 2", N + "btnDifficultyGo", "run 2",
            N + "checksRootGo/checkOptions/template(Clone)/optionEnabled", "run 2", "look", N + "mainButton", "run 2", N + "mainButton",
            "run 120", "click " + U + "NUPanelTop(Clone)/MainMenuButton", "run 2", "click " + U + "NUMainMenuDialog(Clone)/btnSave",
            "run 2", "look", "click " + U + "NUMainMenuDialog(Clone)/btnResume", "run 2" }.Concat(Fight.ToTheBandits).Concat(new[] {
            Fight.Chat + "Say 2", "run 300",
            "key Q", "run 1", "gui Character", "run 1", "gui Hero", "run 1", "gui KILL", "run 1", "key Q", "run 300", "look" }).ToArray());
        // The deposit duration slider moves right once and left twice and the money slider left
        // once before the deal. The credit money slider moves left once before its deal. The bank
        // is then closed and Salem's route is looked at before and after Slider.
        finances = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame("key Q", "run 1", "gui Economy", "run 1", "gui U.S.",
            "run 1", "key Q", "run 2", D + "sliderDuration/buttonRight", D + "sliderDuration/buttonLeft", D + "sliderDuration/buttonLeft",
            D + "sliderMoney/buttonLeft", "run 2", "look", D + "buttonDeal", "run 100", "look", C + "sliderMoney/buttonLeft", "run 2",
            C + "buttonDeal", "run 100", "look",
            "click " + U + "NUBank(Clone)/Panel/TRU/closeButton", "run 2", "click " + U + "NUPanelTop(Clone)/WMTButton", "run 60",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", "look", Slider, "run 2", "look"));
    }

    [Test]
    public void DifficultySettingsSwitchNoSavesOnAndTheHeroesDeathEndsTheGame()
    {
        StringAssert.DoesNotContain("Exception", newGame);
        StringAssert.Contains("NUNewGameDialog3(Clone)/Panel/TU/TopLabel: Difficulty settings", newGame);
        StringAssert.Contains("checkOptions/template(Clone)/optionName: No saves", newGame);
        StringAssert.Contains("difficultyNameText: Custom", newGame);
        StringAssert.Contains("NUMainMenuDialog(Clone)/Panel/TU/TopLabel: Game Menu", newGame);
        // No Save Game title anywhere in the output shows that the Save click in the hardcore
        // game's menu opened no save dialog.
        StringAssert.DoesNotContain("TopLabel: Save Game", newGame);
        StringAssert.Contains("> scene MainActionScene", newGame);
        StringAssert.Contains("NUGameOverDialog(Clone)/Panel/TU/TopLabel: Killed", newGame);
        StringAssert.Contains("NUGameOverDialog(Clone)/button/buttonText: Game Over", newGame);
        // The save file must be gone from the first session's own data directory once the game
        // ends.
        FileAssert.DoesNotExist(System.IO.Path.Combine(hardcoreData, "persistent", "CurrentSaveData0.dat"));
    }

    [Test]
    public void FinancesDialogOpensOneDepositAtTheSlidersTerms()
    {
        // The debug panel's economy page logs its own fault (town 5 is not in the world map) until it is closed.
        string dialog = finances.Substring(finances.IndexOf("> " + D.Substring(6), StringComparison.Ordinal));
        // The cut starts at a "> " followed by the deposit block's path; D.Substring(6) drops the
        // six characters of "click ".
        StringAssert.DoesNotContain("log: Exception", dialog);
        StringAssert.Contains("depositRootGO/txtMoney: $1,999", dialog);
        StringAssert.Contains("depositRootGO/txtDuration: 88day(s)", dialog);
        StringAssert.Contains("rows/0/type/text: Deposit", dialog);
        StringAssert.Contains("rows/0/payment/text: $2,066", dialog);
        StringAssert.Contains("depositEmptyText: You can only have one deposit account at this bank", dialog);
        // The trailing "\n" makes the money match whole, so "$1,999" or "$1,472" can't satisfy it.
        // For example, the $2,000 of a new game less the $1,999 deposit leaves $1.
        StringAssert.Contains("componentText: $1\n", dialog);
    }

    [Test]
    public void FinancesDialogTakesOneCreditOfTheSlidersAmount()
    {
        // deal is the echo of the credit slider click; the $500 amount is checked only in the
        // output before it.
        int deal = finances.IndexOf("> " + C + "sliderMoney/buttonLeft", StringComparison.Ordinal);
        StringAssert.Contains("creditRootGO/txtMoney: $500", finances.Substring(0, deal));
        string credit = finances.Substring(deal);
        StringAssert.DoesNotContain("log: Exception", credit);
        StringAssert.Contains("componentText: $500\n", credit);
        StringAssert.Contains("rows/0/type/text: Credit", credit);
        StringAssert.Contains("creditEmptyText: You can only have one credit at this bank", credit);
        // After the deal the credit form's amount line no longer appears, alongside the one-credit
        // text.
        StringAssert.DoesNotContain("creditRootGO/txtMoney", credit);
    }

    [Test]
    public void CoalConsumptionSliderLowersTheCoalAndLengthensTheTrip()
    {
        int set = finances.IndexOf("> " + Slider, StringComparison.Ordinal);
        // A missing echo makes IndexOf return -1, and Substring(0, -1) would throw; this assertion
        // fails first with a clear message.
        Assert.That(set, Is.GreaterThan(0));
        StringAssert.Contains("UIWorldMapRouteDialog(Clone)/CoalValue: 1.1/0.1tons", finances.Substring(0, set));
        StringAssert.Contains("UIWorldMapRouteDialog(Clone)/TimeValue: 7h", finances.Substring(0, set));
        // The 0.7 setting takes the coal from 1.1 to 0.8 tons and the trip from 7h to 9h. The old
        // values are checked before the echo and the new ones after it.
        StringAssert.Contains("UIWorldMapRouteDialog(Clone)/CoalValue: 0.8/0.1tons", finances.Substring(set));
        StringAssert.Contains("UIWorldMapRouteDialog(Clone)/TimeValue: 9h", finances.Substring(set));
    }
}
