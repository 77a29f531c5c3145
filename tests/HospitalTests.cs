using NUnit.Framework;

// Salem after the README's hire and fight: the hospital (shut at night, open after the skip) and the sheriff's jail,
// a prisoner bailed with money and the next one refused without it (the dialog's answer and the jail panel's button).
[TestFixture]
public class HospitalTests
{
    const string U = "UIManager/NURoot/";
    const string R = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string J = U + "NUPersonDialog(Clone)/Left/Jail/NUJailPanel/";
    string hospital, bailed, refused;

    [OneTimeSetUp]
    public void Play()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Mercenary", "run 100", "click " + R + "Say 2", "run 100", "click " + R + "Say 6", "run 100",
            "click " + U + "NUPanelTop(Clone)/WMTButton", "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal",
            "click " + U + "NUPanelTop(Clone)/WMTButton", "run 120", "click " + U + "NUPanelTop(Clone)/WMTButton", "run 120",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", "click " + U + "UIWorldMapRouteDialog(Clone)/TravelButton",
            "run 400", "click " + R + "Say 2", "run 2000", "click " + U + "NUActionSceneStatistic(Clone)/continueButton", "run 200",
            "click Salem/Hospital", "run 2", "look", "click " + U + "NUInfoDialog(Clone)/noButton", "run 30",
            "click Salem/Hospital", "run 5", "look", "click " + U + "NUHospitalDialog(Clone)/Panel/TRU/closeButton", "run 2",
            "click Salem/Sheriff", "run 100", "click " + R + "Say 3", "run 100", "look",
            "click " + R + "Say 8", "run 5", "click " + J + "rootTr/prisonerTemplate(Clone)", "run 2", "click " + J + "btnDeposit", "run 2", "look"));
        StringAssert.DoesNotContain("Exception", output);
        int open = output.IndexOf("> click Salem/Hospital", output.IndexOf("> click " + U + "NUInfoDialog(Clone)/noButton"));
        int bail = output.IndexOf("> click " + R + "Say 3");
        int refuse = output.IndexOf("> click " + R + "Say 8");
        hospital = output.Substring(0, bail);
        bailed = output.Substring(bail, refuse - bail);
        refused = output.Substring(refuse);
        Assert.That(open, Is.GreaterThan(0));
    }

    [Test]
    public void HospitalOpensInTheMorning()
    {
        StringAssert.Contains("NUInfoDialog(Clone)/infoText: Opening hours 08:00 - 20:00", hospital);
        StringAssert.Contains("NUHospitalDialog(Clone)/Panel/TU/TopLabel: Hospital", hospital);
        StringAssert.Contains("NUHospitalDialog(Clone)/Beds/patientTemplate(Clone)#3/HealRemainValue", hospital);
        StringAssert.Contains("DateText: 26 Aug 1860", hospital);
    }

    [Test]
    public void PrisonerBailedWithMoney()
    {
        StringAssert.Contains("set free from jail in Salem", bailed);
        StringAssert.Contains("componentText: $692", bailed);
        StringAssert.Contains("Deposit is: $784", bailed);
    }

    [Test]
    public void BailRefusedWithoutMoney()
    {
        StringAssert.Contains("NUInfoDialog(Clone)/Panel/TU/TopLabel: Requirements not met", refused);
        StringAssert.Contains("Have $784.", refused);
        StringAssert.Contains("txtButtonDeposit: Security deposit: <color=#440000FF>$784</color>", refused);
        StringAssert.Contains("componentText: $692", refused);
        StringAssert.DoesNotContain("componentText: $0", refused);
    }
}
