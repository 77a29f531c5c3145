/*
 * Checks how enemy engineers respond to a damaged tactical point in a forge mini game: which
 * engineer takes the job, fixing from a Fix slot, going to the forge once the medkit is drawn on,
 * and coming back. SetupTest builds the train, the mini game and its objects, and fetches the
 * character with id 0 from the CharacterManager singleton. Each test then calls InitTest to place
 * every character before any timed update. RunFixReload runs the shared shelter, forge, shelter
 * cycle, and tests inject their own checks through three optional callbacks. Because the managers
 * are singletons, FinalizeTest undoes the mini game manager and the train after each test.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class EnemyFixPreconditionTest : BaseTest
{
    /// <summary>
    /// Resource path handed to the mini game factory to build the mini game that every test runs
    /// in.
    /// </summary>
    private const string MiniGameContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/MiniGameForgeContextUnitTest";

    private const int EnginerId = 0;

    private Character _engineer1;

    /// <summary>
    /// Set only in TwoEngineersTest, where a second engineer is created and added to the manager.
    /// </summary>
    private Character _engineer2;

    /// <summary>
    /// Kept so tests can pick waypoint nodes after SetupTest has built the objects.
    /// </summary>
    private MiniGame _miniGame;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain();

        GeneralHelper.InitIfFull<MiniGameManager>(Singleton<MiniGameManager>.instance);
        Singleton<MiniGameManager>.instance.IsFreeSpace = false;

        var miniGameContext = MiniGame.Factory.Instance.GetContextFromUri(MiniGameContextUri);
        var miniGame = _miniGame = MiniGame.Factory.Instance.CreateModel(miniGameContext);
        miniGame.Position = Vector3.zero;
        miniGame.Direction = -Vector3.forward;
        miniGame.GenerateMiniGameObjectsScheme();

        miniGame.CreateMiniGameObjects(false);
        miniGame.Update(100);

        // Only the character with id 0 is fetched here; its mini game data and position are set
        // later, when each test calls InitTest.
        _engineer1 = Singleton<CharacterManager>.instance.GetById(EnginerId);
    }

    /// <summary>
    /// Gives every character in the CharacterManager the same mini game data and puts it at
    /// startNode's world position, so all characters start from one node; characters added after
    /// this call are not placed.
    /// </summary>
    private static void InitTest(MiniGame miniGame, WaypointNode startNode)
    {
        var characters = Singleton<CharacterManager>.instance.Entities();
        for (int i = 0, imax = characters.Count; i < imax; i++)
        {
            var character = characters[i];
            character.MiniGameData = new MiniGameData(miniGame, miniGame.Id, startNode);
            character.Position = startNode.GetWorldPosition();
        }
    }

    [TearDown]
    public override void FinalizeTest()
    {
        // The manager is finalized before the base teardown, then the train is destroyed and
        // Train.userTrain cleared so no train carries into the next test.
        GeneralHelper.FiniIfNotFull(Singleton<MiniGameManager>.instance);

        base.FinalizeTest();

        if (Train.userTrain != null)
        {
            Train.userTrain.Destroy();
            Train.userTrain = null;
        }
    }

    [Test]
    public void TwoEngineersTest()
    {
        // Added to the manager before InitTest runs, so the second engineer is placed at the same
        // node as the first.
        _engineer2 = TestHelper.CreateEnemyCharacter($"engineer_{2}", 15, 10, 10, 10);
        _engineer2.EnableTrainEntering = false;
        _engineer2.HealSkill.SkillLevel = 10;
        _engineer2.FixSkill.SkillLevel = 10;
        Singleton<CharacterManager>.instance.Add(_engineer2);

        InitTest(_miniGame, _miniGame.GetWaypointNode(0));
        GOAP.GOAPEditorLogger.InitAndStartLogger(_engineer1, true);

        // The point is looked up as a Shelter for the first engineer and damaged to half its
        // BaseHp so that it needs fixing.
        var forge = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(_engineer1, ETacticalPointKind.Shelter);

        forge.AcceptDamage(forge.BaseHp * 0.5f, false, default(Vector3), null);

        TestHelper.Update(0.1f);

        // After a single 0.1 update the first engineer must own and target the point, while the
        // second must do neither, so only one engineer is assigned to it.
        Assert.AreEqual(_engineer1.Id, forge.EngineerId);
        Assert.AreEqual(_engineer1.TargetId, forge.Id);
        Assert.AreNotEqual(_engineer2.Id, forge.EngineerId);
        Assert.AreNotEqual(_engineer2.TargetId, forge.Id);
    }

    /// <summary>
    /// Runs one fix cycle: a shelter is damaged to half, the engineer reaches it and fixes from a
    /// Fix slot, the medkit must be drawn on, the engineer spends timeToForge at the forge, and if
    /// a shelter is found it is damaged again when full and fixing must resume. The callbacks run
    /// in this order: initial, then postInitial with the Hp saved right after the damage, then
    /// postForge after the forge checks. timeStamp is only passed through to TestHelper.Update.
    /// </summary>
    private static void RunFixReload(Character engineer,
                                 float timeToShelter = 15, float timeToForge = 60, float timeStamp = 10,
                                 System.Action<Character, TacticalPoint> initialTestAction = null,
                                 System.Action<Character, TacticalPoint, float> postInitialTestAction = null,
                                 System.Action<Character, TacticalPoint> postForgeTestAction = null)
    {
        GOAP.GOAPEditorLogger.InitAndStartLogger(engineer, true);

        var shelter = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(engineer, ETacticalPointKind.Shelter);

        shelter.AcceptDamage(shelter.BaseHp * 0.5f, false, default(Vector3), null);
        // Saved after the damage and passed to postInitialTestAction, so callers can check that
        // fixing raised Hp.
        float prevHp = shelter.Hp;

        TestHelper.Update(timeToShelter);

        Assert.AreEqual(engineer.Id, shelter.EngineerId);
        Assert.AreEqual(engineer.TargetId, shelter.Id);
        Assert.AreNotEqual(engineer.SlotId, -1);
        var slot = TacticalPointSlot.FindSlotById(engineer.SlotId);
        Assert.AreEqual(slot, shelter.IsAttached(engineer));
        // Kind is a set of flags; any slot that has the Fix bit passes, whatever other bits it
        // has.
        Assert.IsTrue((slot.Kind & ETacticalPointSlotKind.Fix) != 0);

        // Two more seconds of fixing before the callbacks run and before the medkit check below.
        TestHelper.Update(2);

        if (initialTestAction != null)
            initialTestAction(engineer, shelter);

        if (postInitialTestAction != null)
            postInitialTestAction(engineer, shelter, prevHp);

        // Fixing must draw on the medkit, so MedkitHp has to be below MedkitBaseHp before the
        // forge leg.
        Assert.IsTrue(engineer.MedkitHp < engineer.MedkitBaseHp);

        //---Go to forge---//

        var forge = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(engineer, ETacticalPointKind.Forge);
        // The engineer must end this update at the forge with its medkit refilled to MedkitBaseHp.
        TestHelper.Update(timeToForge, false, timeStamp);

        Assert.AreEqual(engineer.TacticalPointId, forge.Id);
        Assert.IsTrue(Mathf.Approximately(engineer.MedkitHp, engineer.MedkitBaseHp));

        if (postForgeTestAction != null)
            postForgeTestAction(engineer, shelter);

        //---Go back to shelter, repair and etc.---//
        shelter = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(engineer, ETacticalPointKind.Shelter);

        // When no shelter is found the return leg is skipped, and the cycle ends after the forge
        // checks.
        if (shelter != null)
        {
            // A shelter already at full Hp is damaged to half again, so the rise in Hp checked
            // below has something to show.
            if (shelter.Hp >= shelter.BaseHp)
                shelter.AcceptDamage(shelter.BaseHp * 0.5f, false, default(Vector3), null);

            prevHp = shelter.Hp;

            TestHelper.Update(10);

            Assert.AreEqual(engineer.Id, shelter.EngineerId);
            Assert.AreEqual(engineer.TargetId, shelter.Id);
            Assert.AreNotEqual(engineer.SlotId, -1);
            slot = TacticalPointSlot.FindSlotById(engineer.SlotId);
            Assert.AreEqual(slot, shelter.IsAttached(engineer));
            Assert.IsTrue((slot.Kind & ETacticalPointSlotKind.Fix) != 0);
            // Hp rising above the value saved before the 10 second update shows that fixing
            // resumed.
            Assert.IsTrue(shelter.Hp > prevHp);
        }
    }

    [Test]
    public void FixTest()
    {
        InitTest(_miniGame, _miniGame.GetWaypointNode(0));

        // Eight more seconds of fixing, after which postInitial expects the engineer to be
        // released (EngineerId, SlotId and TargetId all -1) with Hp above the damaged value, and
        // postForge expects the shelter at full BaseHp.
        System.Action<Character, TacticalPoint> initialTestAction = (c, t) =>
        {
            TestHelper.Update(8);
        };

        System.Action<Character, TacticalPoint, float> postInitialTestAction = (c, t, f) =>
        {
            Assert.AreEqual(-1, t.EngineerId);
            Assert.IsTrue(t.Hp > f);
            Assert.AreEqual(-1, c.SlotId);
            Assert.AreEqual(-1, c.TargetId);
        };

        System.Action<Character, TacticalPoint> postForgeTestAction = (c, t) =>
        {
            Assert.IsTrue(Mathf.Approximately(t.Hp, t.BaseHp));
        };

        // Timings: 15 to reach the shelter, 60 for the forge leg, 10 passed as the time stamp.
        RunFixReload(_engineer1, 15, 60, 10, initialTestAction, postInitialTestAction, postForgeTestAction);
    }

    [Test]
    public void FixFromForgeTest()
    {
        // Characters start at the forge's parent node instead of node 0; the checks are otherwise
        // the same as in FixTest, with 12 as timeToShelter.
        var forge = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(_engineer1, ETacticalPointKind.Forge);
        var node = _miniGame.GetWaypointNode(forge.ParentNodeId);
        InitTest(_miniGame, node);

        System.Action<Character, TacticalPoint> initialTestAction = (c, t) =>
        {
            TestHelper.Update(8);
        };

        System.Action<Character, TacticalPoint, float> postInitialTestAction = (c, t, f) =>
        {
            Assert.AreEqual(-1, t.EngineerId);
            Assert.IsTrue(t.Hp > f);
            Assert.AreEqual(-1, c.SlotId);
            Assert.AreEqual(-1, c.TargetId);
        };

        System.Action<Character, TacticalPoint> postForgeTestAction = (c, t) =>
        {
            Assert.IsTrue(Mathf.Approximately(t.Hp, t.BaseHp));
        };

        RunFixReload(_engineer1, 12, 60, 10, initialTestAction, postInitialTestAction, postForgeTestAction);
    }

    [Test]
    public void InterruptedFixTest()
    {
        InitTest(_miniGame, _miniGame.GetWaypointNode(0));

        System.Action<Character, TacticalPoint> initialTestAction = (c, t) =>
        {
            // Damage equal to BaseHp is dealt mid-fix; two seconds later the engineer must have
            // left its slot and dropped its target.
            t.AcceptDamage(t.BaseHp, false, default(Vector3), null);
            TestHelper.Update(2);
        };

        System.Action<Character, TacticalPoint, float> postInitialTestAction = (c, t, f) =>
        {
            Assert.AreEqual(-1, c.SlotId);
            Assert.AreEqual(-1, c.TargetId);
        };

        // No postForge callback, so only RunFixReload's own forge and return checks apply.
        RunFixReload(_engineer1, 15, 60, 10, initialTestAction, postInitialTestAction);
    }

    [Test]
    public void MedkitEmptyWhileFixingTest()
    {
        InitTest(_miniGame, _miniGame.GetWaypointNode(0));

        System.Action<Character, TacticalPoint, float> postInitialTestAction = (c, t, f) =>
        {
            Assert.IsTrue(t.Hp > f);
            Assert.AreEqual(t.Id, c.TargetId);
        };

        System.Action<Character, TacticalPoint> initialTestAction = (c, t) =>
        {
            // The medkit is emptied three seconds into the fix while the shelter is still below
            // BaseHp; postInitial then expects the engineer to still target the shelter with Hp
            // raised.
            TestHelper.Update(3);
            c.MedkitHp = 0;
            Assert.IsTrue(!Mathf.Approximately(t.Hp, t.BaseHp));
        };

        System.Action<Character, TacticalPoint> postForgeTestAction = (c, t) =>
        {
            // After the forge leg, 15 more seconds must bring the shelter to full BaseHp.
            TestHelper.Update(15);
            Assert.IsTrue(Mathf.Approximately(t.Hp, t.BaseHp));
        };

        // The forge leg gets 100 seconds here instead of 60.
        RunFixReload(_engineer1, 15, 100, 10, initialTestAction, postInitialTestAction, postForgeTestAction);
    }
}
