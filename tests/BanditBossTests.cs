using System;
using System.Collections.Generic;
using NUnit.Framework;

// The road bandits' leader in one session: after the README's first fight the band is destroyed and its area sleeps;
// back in Portland the time skips past its return, and on the road to Salem the woken area generates its leader from
// the BanditBoss set. He must be armed to join the fight (a leader left out shows "1 enemy left" with nobody there).
[TestFixture]
public class BanditBossTests
{
    [Test]
    public void GeneratedLeaderJoinsTheSecondFight()
    {
        List<string> lines = Road.FirstFightAndBack();
        Road.WaitAndGoBack(lines);
        lines.Add("look");
        string output = GameRun.Play(GameRun.NewDataDir(), lines.ToArray());
        // Each stop by the bandits logs the ambush; the second fight follows the last of them (each is printed and logged).
        string[] parts = output.Split(new[] { "Analytics event BD DIALOG AGGR NPC" }, StringSplitOptions.None);
        Assert.AreEqual(5, parts.Length, output);
        StringAssert.Contains("missionDescription: 1 enemy left", parts[4]);
        // The leader's own HP bar, under his generated name (the Road Bandit is not loaded back in this session).
        StringAssert.IsMatch("\n> (?!Hero/)[^/\n]+/Cowboy\\(Clone\\)/CharacterHpBar\\(Clone\\)/mainPanel/hpPanel/hpCountText: 10", parts[4]);
        StringAssert.DoesNotContain("Road Bandit", parts[4]);
        StringAssert.DoesNotContain("Exception", output);
    }
}
