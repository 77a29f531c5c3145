/*
 * Each fixture plays one long session in its one-time setup and then cuts the output into slices
 * at echoed "> " command lines; the tests assert on these slices. Both sessions hire the mercenary
 * in Portland, reach Salem by the road fight, and meet the hospital's night closing with a second
 * click after the info dialog's No. HospitalTests continues to the sheriff's bail answers.
 * HospitalTreatmentTests first visits Portland and returns, hurts the crew through the debug
 * panel, and starts treatments. Slice bounds come from IndexOf and must rise in output order, or
 * Substring throws during setup.
 */
using System.Linq;
using NUnit.Framework;

// Salem after the README's hire and fight: the hospital (shut at night, open after the skip) and the sheriff's jail,
// a prisoner bailed with money and the next one refused without it (the dialog's answer and the jail panel's button).
[TestFixture]
public class HospitalTests
{
    const string U = "UIManager/NURoot/";
    /// <summary>
    /// R is the chat rows' path; "Say n" appended to it clicks the dialog's n-th answer row.
    /// </summary>
    const string R = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string J = U + "NUPersonDialog(Clone)/Left/Jail/NUJailPanel/";
    string hospital, bailed, refused;

    [OneTimeSetUp]
    public void Play()
    {
        // Order: hire (Say 2 then Say 6), turn on coal auto-buy on Salem's route, travel, and
        // answer the fight with Say 2 before continuing. Then comes the closed hospital, its
        // reopening after the noButton, the sheriff's Say 3 bail, and the Say 8 attempt through
        // the jail panel's btnDeposit.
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
        // The search starts after the noButton echo so it finds the second hospital click, not the
        // first.
        int open = output.IndexOf("> click Salem/Hospital", output.IndexOf("> click " + U + "NUInfoDialog(Clone)/noButton"));
        int bail = output.IndexOf("> click " + R + "Say 3");
        int refuse = output.IndexOf("> click " + R + "Say 8");
        // hospital runs up to the bail answer, bailed runs from there up to the refused one, and
        // refused is the rest; refuse must come after bail or the length goes negative.
        hospital = output.Substring(0, bail);
        bailed = output.Substring(bail, refuse - bail);
        refused = output.Substring(refuse);
        // open is only checked here, proving the second hospital click took place.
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
        // The bailed slice's money, read through GameRun.Money, is $784 less than the hospital
        // slice's. For example, $1,500 there would read $716 here.
        Assert.AreEqual(GameRun.Money(hospital) - 784, GameRun.Money(bailed));
        StringAssert.Contains("Deposit is: $784", bailed);
    }

    [Test]
    public void BailRefusedWithoutMoney()
    {
        StringAssert.Contains("NUInfoDialog(Clone)/Panel/TU/TopLabel: Requirements not met", refused);
        StringAssert.Contains("Have $784.", refused);
        StringAssert.Contains("txtButtonDeposit: Security deposit: <color=#440000FF>$784</color>", refused);
        // The refusal leaves the money as it was after the bail, and no $0 balance is ever shown.
        Assert.AreEqual(GameRun.Money(bailed), GameRun.Money(refused));
        StringAssert.DoesNotContain("componentText: $0", refused);
    }
}

// Two crew members treated in Salem's hospital (on the second visit: the code heals in a visited town only) after the
// fight, hurt through the debug panel, and a treatment refused once the money is spent.
[TestFixture]
public class HospitalTreatmentTests
{
    const string U = "UIManager/NURoot/";
    const string R = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string H = U + "NUHospitalDialog(Clone)/";
    const string C = U + "NUCharacterPanel(Clone)/";
    string before, treated, refused;

    // The world map, the town's route dialog (the given clicks on it) and the travel.
    static string[] Travel(string town, params string[] onTheRoute)
    {
        // The six base commands (map click, run, town click, run, travel click, run) wrap the
        // given clicks, which land between the town click and the travel.
        return new[] { "click " + U + "NUPanelTop(Clone)/WMTButton", "run 60", "click townObjectRootTr frame/townObjectRootTr/" + town, "run 2" }
            .Concat(onTheRoute).Concat(new[] { "click " + U + "UIWorldMapRouteDialog(Clone)/TravelButton", "run 400" }).ToArray();
    }

    [OneTimeSetUp]
    public void Play()
    {
        // The debug panel (key Q) heals and then damages the Hero and then the Mercenary. The
        // character dialog's look records their hit points before the hospital.
        string[] hurt = { "key Q", "run 1", "gui Character", "run 1", "gui Hero", "run 1", "gui Heal", "run 1", "gui Add damage", "run 1",
            "gui Mercenary", "run 1", "gui Heal", "run 1", "gui Add damage", "run 1", "key Q", "run 1",
            "click " + C + "bigMate(Clone)/DialogButton", "run 5", "look", "key Escape", "run 2" };
        // Skip(1) drops Travel's map click because the steps before it already opened the world
        // map. The Portland round trip puts the treatment on a second visit to Salem.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Mercenary", "run 100", "click " + R + "Say 2", "run 100", "click " + R + "Say 6", "run 100",
            "click " + U + "NUPanelTop(Clone)/WMTButton", "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal",
            "click " + U + "NUPanelTop(Clone)/WMTButton", "run 120", "click " + U + "NUPanelTop(Clone)/WMTButton", "run 60")
            .Concat(Travel("Salem").Skip(1)).Concat(new[] { "click " + R + "Say 2", "run 2000", "click " + U + "NUActionSceneStatistic(Clone)/continueButton", "run 200" })
            .Concat(Travel("Portland")).Concat(Travel("Salem", "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal")).Concat(hurt).Concat(new[] {
            "click Salem/Hospital", "run 2", "click " + U + "NUInfoDialog(Clone)/noButton", "run 30", "click Salem/Hospital", "run 5",
            "click " + C + "bigMate(Clone)/HealBlock/HealBackground", "run 5", "look",
            "click " + H + "NewPatient/StartButton", "run 5", "click " + H + "NewPatient/StartButton", "run 300", "look",
            "click " + H + "Panel/TRU/closeButton", "run 2", "click " + U + "NUPanelTop(Clone)/TimeSkipButton", "run 30",
            "click " + U + "NUPanelTop(Clone)/TimeSkipButton", "run 30", "click " + C + "outTrainedTemplate(Clone)/DialogButton", "run 5", "look",
            "key Escape", "run 2", "key Q", "run 1", "gui Character", "run 1", "gui Hero", "run 1", "gui Add damage", "run 1",
            "gui -$400", "run 1", "gui -$400", "run 1", "gui -$400", "run 1", "gui -$400", "run 1", "key Q", "run 300",
            "click Salem/Hospital", "run 5", "click " + C + "outTrainedTemplate(Clone)/HealBlock/HealBackground", "run 5",
            "click " + H + "NewPatient/StartButton", "run 5", "look" }).ToArray());
        StringAssert.DoesNotContain("Exception", output);
        // start is the first StartButton click; refuse is the first of the four -$400 debug clicks
        // that drain the money.
        int start = output.IndexOf("> click " + H + "NewPatient/StartButton");
        int refuse = output.IndexOf("> gui -$400");
        Assert.That(start, Is.GreaterThan(0));
        // refuse must follow start, or treated's Substring length would be negative.
        Assert.That(refuse, Is.GreaterThan(start));
        before = output.Substring(0, start);
        treated = output.Substring(start, refuse - start);
        refused = output.Substring(refuse);
    }

    [Test]
    public void TwoCrewMembersTreated()
    {
        StringAssert.Contains("NUTeammate/txtHp: 8/10", before);
        StringAssert.Contains(H + "NewPatient/Name: Hero", before);
        StringAssert.Contains("Start treatment <color=#440000>$2</color>", before);
        StringAssert.Contains("componentText: $1,472", before);
        StringAssert.Contains(H + "Beds/patientTemplate(Clone)#2/HealRemainValue: 2hours", treated);
        // Two starts at $2 each: $1,472 − 2 − 2 = $1,468.
        StringAssert.Contains("componentText: $1,468", treated);
        StringAssert.Contains("Mercenary has completed medical treatment in Salem", treated);
        StringAssert.Contains("NUTeammate/txtHp: 10/10", treated);
    }

    [Test]
    public void TreatmentRefusedWithoutMoney()
    {
        // After the four -$400 clicks the money reads $0, and the Hero is offered again as a new
        // patient.
        StringAssert.Contains("componentText: $0", refused);
        StringAssert.Contains(H + "NewPatient/Name: Hero", refused);
        StringAssert.DoesNotContain("has started medical treatment", refused);
        // No treatment starts, and no bed shows the 2 hours left that a started one showed before.
        StringAssert.DoesNotContain("HealRemainValue: 2hours", refused);
    }
}
