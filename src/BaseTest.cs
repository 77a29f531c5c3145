using Damage.ProjectileBlocks;
using GameLogic;
using GOAP;
using NUnit.Framework;

/// <summary>
/// Base of the unit test fixtures: a settable clock, unit-test mode, the test game (unless
/// IsInitGame is cleared before SetupTest), the managers the tests use and the test tuning values.
/// SetupTest may run twice in one test; each run starts from fresh managers.
/// </summary>
public class BaseTest
{
    public bool IsInitGame { get; set; }

    public BaseTest()
    {
        IsInitGame = true;
    }

    [SetUp]
    public virtual void SetupTest()
    {
        GameTime.time = new DummyTime();
        Game.IsUnitTestRunning = true;
        BaseSkill<FixSkillContext, FixSkillLevelModifier, FixSkillContextHolder, FixAbility>.IsUnitTest = true;
        BaseSkill<HealSkillContext, HealSkillLevelModifier, HealSkillContextHolder, HealAbility>.IsUnitTest = true;
        BaseSkill<SurviveSkillContext, SurviveSkillLevelModifier, SurviveSkillContextHolder, SurviveAbility>.IsUnitTest = true;

        FiniManagers();
        if (IsInitGame)
        {
            Game.InitForTests();
        }

        // The test game already starts these three.
        GeneralHelper.InitIfFull(CarriageManager.instance);
        GeneralHelper.InitIfFull(SlotManager.instance);
        GeneralHelper.InitIfFull(FixManager.instance);
        Singleton<Planner>.Init();
        Singleton<CharacterManager>.Init();
        Singleton<MiniGameManager>.Init();
        // Tactical point ids restart at 0 for each test, as for each battle.
        TypedModel<TacticalPointContext, TacticalPoint>.InitId(0);
        Singleton<TacticalPointManager>.Init();
        Singleton<FireManager>.Init();
        Singleton<BlockProjectileManager>.Init();
        Singleton<WorldObjectManager>.Init();
        Singleton<Landscape>.Init();
        Singleton<EffectsManager>.Init();
        Singleton<MissionManager>.Init();
        Singleton<TransportManager>.Init();
        Singleton<RailroadObstacleManager>.Init();

        // A fire context a fixture installed for its own fires is not left to the next test.
        Fire.Factory.defaultContext = null;
        // Curve keys restart for each test, as the scene's rendering setup restarts them.
        RailroadSegmentCurveFactory.Init();
        // Path searches take their nodes from this pool, sized as the action scene sizes it.
        WalkableNodesPool.Init(ActionSceneController.DefaultWalkablePoolSize);
        TestHelper.LoadTestGlobalVariables();
        // No scene runs in a test, so what a scene starts is started here: the model interpolator
        // (as the station scene starts it) and the default selection visitor.
        ModelInterpolator.Init();
        SelectionVisitorHolder.SetDefaultSelectionVisitor(SelectionVisitorProvider.GetGetDefaultSelectionVisitor());
    }

    [TearDown]
    public virtual void FinalizeTest()
    {
        FiniManagers();
    }

    private static void FiniManagers()
    {
        if (Game.Instance != null)
        {
            Game.DestroyFromTests();
        }

        GeneralHelper.FiniIfNotFull(RailroadObstacleManager.instance);
        GeneralHelper.FiniIfNotFull(TransportManager.instance);
        GeneralHelper.FiniIfNotFull(MissionManager.instance);
        GeneralHelper.FiniIfNotFull(EffectsManager.instance);
        GeneralHelper.FiniIfNotFull(Landscape.instance);
        GeneralHelper.FiniIfNotFull(WorldObjectManager.instance);
        GeneralHelper.FiniIfNotFull(BlockProjectileManager.instance);
        GeneralHelper.FiniIfNotFull(FireManager.instance);
        GeneralHelper.FiniIfNotFull(TacticalPointManager.instance);
        GeneralHelper.FiniIfNotFull(CharacterManager.instance);
        GeneralHelper.FiniIfNotFull(Planner.instance);
        GeneralHelper.FiniIfNotFull(FixManager.instance);
        GeneralHelper.FiniIfNotFull(SlotManager.instance);
        GeneralHelper.FiniIfNotFull(CarriageManager.instance);
    }
}
