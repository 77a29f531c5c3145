using System;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

// The crew's work in the road bandits' fight: the hired mercenary (Fix and Heal) repairs the locomotive and heals the
// hero; in the courier level a fire that the overpowered boiler starts is put out by the crew.
[TestFixture]
public class CrewFightTests
{
    const string Say = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";
    const string Actions = "UIManager/NURoot/NUActionPanelView(Clone)/interactableTemplate(Clone)";
    const string Crew = "click UIManager/NURoot/NUCharacterPanel(Clone)/";
    static readonly string[] Hire = { "click Mercenary", "run 100", Say + 2, "run 100", Say + 6, "run 100" };

    // The kit's value on the action panel's button (#3 repair, #4 heal).
    static int Kit(string look, string button)
    {
        return int.Parse(Regex.Match(look, Regex.Escape(Actions + button + "/textValue: ") + "([0-9]+)").Groups[1].Value);
    }

    [Test]
    public void HiredMercenaryRepairsTheLocomotiveAndHealsTheHero()
    {
        const string damage = "gui <color=#FF0000FF>- HP</color>";
        string output = Fight.Play(Hire, "run 100", "key Q", "run 2", damage, "run 1", damage, "run 1", "gui Hero", "run 1",
            "gui Add damage", "run 1", "gui Add damage", "run 1", "key Q", "run 2", Crew + "bigMate(Clone)#2/Icon", "run 2", "look",
            "click " + Actions + "#3/button", "run 1", "click FixPoint_FixPoint_view(Clone)", "run 300", "look",
            "click " + Actions + "#4/button", "run 1", Crew + "bigMate(Clone)/Icon", "run 300", "look");
        string[] looks = output.Split(new[] { "> click " + Actions }, StringSplitOptions.None);
        StringAssert.Contains(Actions + "#3/textValue: 100", looks[0]);
        StringAssert.Contains("Hero/Cowboy(Clone)/CharacterHpBar(Clone)/mainPanel/hpPanel/hpCountText: 6", looks[0]);
        Assert.Less(Kit(looks[1], "#3"), 100, "the repair kit drains while he repairs");
        StringAssert.Contains("Hero/Cowboy(Clone)/CharacterHpBar(Clone)/mainPanel/hpPanel/hpCountText: 10", looks[2]);
        Assert.Less(Kit(looks[2], "#4"), 100, "the medkit drains while he heals");
        StringAssert.DoesNotContain("Exception", output);
    }

    // Full power in the courier level (the bandits' Say 3: no enemy aims at the crew), reversed every 200 frames so the
    // train stays short of the distance, until the boiler (above 90% power) sets the locomotive on fire; then the brake.
    // The crew's plans (GOAP ExtinguishFire) put the fires out; one out of the holding crew's reach is put out by the
    // mercenary on the player's order (the extinguish button, then the fire), all within the level's 40 s.
    [Test]
    public void CrewPutsOutTheBoilersFire()
    {
        using (var game = new GameRun.Live())
        {
            game.Send(Hire.Concat(Fight.ToTheBandits).Concat(new[] { Say + 3, "run 100", "set " + Fight.Panel + "/slider 1" }).ToArray());
            const string where = "where Fire_Fire_view(Clone)", burning = "> Fire_Fire_view(Clone) at (";
            string fire = "";
            for (int i = 0; i < 36 && !fire.Contains(burning); i++)
                fire = game.Send(i % 4 == 3 ? new[] { "run 50", "click " + Fight.Panel + "/btnReverse", where } : new[] { "run 50", where });
            StringAssert.Contains(burning, fire, "the boiler set the locomotive on fire");
            fire = game.Send("click " + Fight.Panel + "/btnBrake", "run 50", where);
            // A round may order nothing (the portrait's click can leave the mercenary unselected), so up to 12 rounds.
            for (int i = 0; i < 12 && fire.Contains(burning); i++)
                fire = game.Send(Crew + "bigMate(Clone)#2/Icon", "run 2", "click " + Actions + "#2/button", "run 1", "click Fire_Fire_view(Clone)",
                    "run 150", where);
            StringAssert.Contains("> Fire_Fire_view(Clone): nothing", fire, "the crew put it out");
            StringAssert.DoesNotContain("Exception", game.Output);
        }
    }

    // A cell that a fire takes tells its listener (the grid, which redraws its marker) when the cell is already on fire.
    [Test]
    public void CellIsOnFireWhenItsListenerIsTold()
    {
        Cell cell = new Cell(new CellContext { cellType = ECellType.Empty }, 0);
        bool onFire = false;
        cell.OnStateChanged = () => onFire = cell.IsOccupiedByFire();
        cell.Occupy(Fire.Factory.Instance.CreateModelFromUri(Fire.Factory.DefaultUri));
        Assert.IsTrue(onFire);
    }
}
