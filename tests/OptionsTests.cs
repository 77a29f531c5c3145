/*
 * Both tests start at the main menu. The first plays two runs on one data directory to check
 * options kept across runs, reading the saved PlayerPrefs.json in between. The second opens and
 * closes the credits.
 */
using NUnit.Framework;
using System.IO;

[TestFixture]
public class OptionsTests
{
    const string Dialog = "UIManager/NURoot/NUGameOptionsDialog2(Clone)";

    [Test]
    public void OptionsAreKeptOnTheNextRunAndCancelReverts()
    {
        string data = GameRun.NewDataDir();
        string output = GameRun.Play(data, "run 3", "click optionsButton", "run 2", "click " + Dialog + "/audioSection/soundOn",
            "set " + Dialog + "/miscSection/unitsSystemDropdown 1", "set " + Dialog + "/miscSection/languageDropdown 1", "run 2",
            "click " + Dialog + "/ButtonOk", "run 2");
        StringAssert.DoesNotContain("Exception", output);
        // The sound toggle is checked in the saved file itself, not on the screen.
        StringAssert.Contains("\"SoundOn\": 0", File.ReadAllText(Path.Combine(data, "persistent", "PlayerPrefs.json")));

        output = GameRun.Play(data, "run 3", "click optionsButton", "run 2", "look",
            "set " + Dialog + "/miscSection/languageDropdown 0", "click " + Dialog + "/ButtonCancel", "run 2",
            "click optionsButton", "run 2", "look");
        // Kept on the next run, and kept again after a switch back to English that Cancel reverts.
        Assert.AreEqual(2, output.Split(new[] { "languageDropdown/Label: German" }, System.StringSplitOptions.None).Length - 1, output);
        StringAssert.Contains("unitsSystemDropdown/Label: American", output);
        StringAssert.DoesNotContain("Exception", output);
    }

    // The main menu's credits list the rows of SpecialModifiers' credits: a lone left side centred, pairs left and right.
    [Test]
    public void CreditsListTheProjectsParts()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), "run 3", "click creditsButton", "run 2", "look",
            "click UIManager/NURoot/NUCredits(Clone)/Panel/TRU/closeButton", "run 2", "look");
        // shown ends at the echo of the close click, so it holds only the look taken while the
        // credits were open.
        string shown = output.Substring(0, output.IndexOf("/closeButton"));
        StringAssert.Contains("txtContent/rowTemplate(Clone)/center: Program", shown);
        StringAssert.Contains("txtContent/rowTemplate(Clone)#2/left: Game code", shown);
        StringAssert.Contains("txtContent/rowTemplate(Clone)#2/right: src", shown);
        // After the close nothing under NUCredits(Clone) may appear.
        StringAssert.DoesNotContain("NUCredits(Clone)", output.Substring(shown.Length));
        StringAssert.DoesNotContain("Exception", output);
    }
}
