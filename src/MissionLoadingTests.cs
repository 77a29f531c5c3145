/*
 * Builds a level mission context as a flat list of holders linked by child ids, loads it into a
 * mission tree, and checks the tree's shape. It also checks how missions appended later through
 * MissionManager fail or complete as the train and clock advance. SetupTest rebuilds the train and
 * the base context before each test. The second and third tests load a separate context and hand
 * its top-level children to AddMission.
 */
using System.Collections.Generic;

using NUnit.Framework;
using GameLogic;

[TestFixture]
public class MissionLoadingTests : BaseTest
{
	/// <summary>
	/// Base tree: main (id 0) holds CoverDistance (id 1, AND) and AtLeastOneSurvive (id 3);
	/// CoverDistance holds SurviveTime (id 2).
	/// </summary>
	private LevelMissionContext _levelContext;

	public MissionLoadingTests()
	{
	}

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		// Builds the train before any mission loads, since several mission inits read
		// Train.userTrain.
		TestHelper.CreateTrain(100f, 5, 3, 3, 1);

		_levelContext = new LevelMissionContext();

		_levelContext.topMissionID = 0;
		_levelContext.missionList = new List<MissionHolder>();

		// Holder 0 is the root because topMissionID starts at 0; GetNextMissionID then hands out
		// 1, 2 and 3.
		MissionHolder mainHolder		= new MissionHolder(0) { context = new MissionContext() { missionType = EMissionType.MainMission, isCritical = false } };
		int coverID						= GetNextMissionID(_levelContext);
		MissionHolder coverHolder		= new MissionHolder(coverID) { context = new MissionContext() { missionType = EMissionType.CoverDistance, expectedMileDistance = 2843f, isCritical = false }, logic = ECompositeMissionLogic.AND };
		int surviveID					= GetNextMissionID(_levelContext);
		MissionHolder surviveHolder		= new MissionHolder(surviveID) { context = new MissionContext() { missionType = EMissionType.SurviveTime, isCritical = true, surviveTime = 60f } };
		int aliveID						= GetNextMissionID(_levelContext);
		MissionHolder aliveHolderr		= new MissionHolder(aliveID) { context = new MissionContext() { missionType = EMissionType.AtLeastOneSurvive, isCritical = true } };

		// The child order here sets the order of compositeMissions that CreateFromContextTest
		// checks.
		mainHolder.childs.Add(coverID);
		mainHolder.childs.Add(aliveID);

		coverHolder.childs.Add(surviveID);

		_levelContext.missionList.Add(mainHolder);
		_levelContext.missionList.Add(coverHolder);
		_levelContext.missionList.Add(surviveHolder);
		_levelContext.missionList.Add(aliveHolderr);
	}

	[Test]
	public void CreateFromContextTest()
	{
		var mission = _levelContext.Load(false);
		Singleton<MissionManager>.instance.MainMission = mission;

		Assert.IsTrue(mission != null);

		// The loaded root keeps isCritical false from its context, and the children's critical
		// flags carry through as well.
		Assert.IsTrue(!mission.IsCritical);
		Assert.IsTrue(mission.compositeMissions.Count == 2);
		Assert.IsTrue(mission.compositeMissions[0].MissionType == EMissionType.CoverDistance);
		Assert.IsTrue(mission.compositeMissions[0].compositeMissions.Count == 1);
		Assert.IsTrue(mission.compositeMissions[0].compositeMissions[0].MissionType == EMissionType.SurviveTime);
		Assert.IsTrue(mission.compositeMissions[0].compositeMissions[0].IsCritical);
		Assert.IsTrue(mission.compositeMissions[1].MissionType == EMissionType.AtLeastOneSurvive);
		Assert.IsTrue(mission.compositeMissions[1].IsCritical);
	}

	[Test]
	public void AppendAndCheckFailMissionTest()
	{
		var mainMission = _levelContext.Load(false);
		Singleton<MissionManager>.instance.MainMission = mainMission;

		LevelMissionContext newMain = new LevelMissionContext();
		newMain.topMissionID = 0;
		newMain.missionList = new List<MissionHolder>();

		MissionHolder mainHolder		= new MissionHolder(0) { context = new MissionContext() { missionType = EMissionType.MainMission, isCritical = false } };
		int timeID						= GetNextMissionID(newMain);
		MissionHolder timeHolder		= new MissionHolder(timeID) { context = new MissionContext() { missionType = EMissionType.ReachPlaceDuringTime, expectedMileDistance = 60f, maxMissionTime = 10f, isCritical = true}, logic = ECompositeMissionLogic.AND};

		mainHolder.childs.Add(timeID);

		newMain.missionList.Add(mainHolder);
		newMain.missionList.Add(timeHolder);

		// Loaded separately; only the new root's children are appended below, and the new root
		// itself is not used further.
		var mission = newMain.Load(false);

		bool isFailed = false;

		foreach(BaseMission sub in mission.compositeMissions)
		{
			// Passes null for completion and a callback that records failure.
			Singleton<MissionManager>.instance.AddMission(sub, ECompositeMissionLogic.AND, null, () => { isFailed = true; });
		}

		// Index 2 expects AddMission to append after the main mission's two base children.
		Assert.IsTrue(mainMission.compositeMissions[2].MissionType == EMissionType.ReachPlaceDuringTime);
		Assert.IsTrue(!isFailed);

		// Advancing 11 seconds passes the 10-second deadline set at load while the 60-mile target
		// stays unreached, so the failure callback must fire.
		TestHelper.Update(timeHolder.context.maxMissionTime + 1f, false);
		Singleton<MissionManager>.instance.Update(timeHolder.context.maxMissionTime + 1f);

		Assert.IsTrue(isFailed);
	}

	[Test]
	public void AppendAndCheckCompleteMissionTest()
	{
		// Spawns a character onto the train before loading; the fail test has no such step.
		Character agent		= TestHelper.CreateAllyCharacter("iVan", 30, 15, 15, 15, true);
		Train.userTrain.SpawnCharacter(agent, null, -1);

		var mainMission = _levelContext.Load(false);
		Singleton<MissionManager>.instance.MainMission = mainMission;

		LevelMissionContext newMain = new LevelMissionContext();
		newMain.topMissionID = 0;
		newMain.missionList = new List<MissionHolder>();

		MissionHolder mainHolder		= new MissionHolder(0) { context = new MissionContext() { missionType = EMissionType.MainMission, isCritical = false } };
		int timeID						= GetNextMissionID(newMain);
		MissionHolder timeHolder		= new MissionHolder(timeID) { context = new MissionContext() { missionType = EMissionType.ReachPlaceDuringTime, expectedMileDistance = 2f, maxMissionTime = 10f, isCritical = true }, logic = ECompositeMissionLogic.AND};

		mainHolder.childs.Add(timeID);

		newMain.missionList.Add(mainHolder);
		newMain.missionList.Add(timeHolder);

		var mission = newMain.Load(false);

		bool isFailed = false;
		bool isComplete = false;

		foreach(BaseMission sub in mission.compositeMissions)
		{
			Singleton<MissionManager>.instance.AddMission(sub, ECompositeMissionLogic.AND, () => { isComplete = true; }, () => { isFailed = true; });
		}

		Assert.IsTrue(mainMission.compositeMissions[2].MissionType == EMissionType.ReachPlaceDuringTime);
		Assert.IsTrue(!isFailed);
		Assert.IsTrue(!isComplete);
		Assert.IsTrue(mainMission.compositeMissions.Count == 3);

		// Sets the train offset to expectedMileDistance plus 1 mile, i.e. 3 miles converted to
		// meters, which is past the 2-mile target.
		Train.userTrain.SetOffsetPosition((timeHolder.context.expectedMileDistance + 1f) * MathHelper.CnvMileToMeter);
		// Nine seconds stays under the 10-second limit, so the ReachPlaceDuringTime child
		// completes.
		TestHelper.Update(timeHolder.context.maxMissionTime - 1f, false);
		Singleton<MissionManager>.instance.Update(timeHolder.context.maxMissionTime - 1f);

		Assert.IsTrue(!isFailed);
		Assert.IsTrue(isComplete);
		// The drop from 3 to 2 children expects MissionManager to remove the completed mission
		// from the main mission.
		Assert.IsTrue(mainMission.compositeMissions.Count == 2);
	}

	private static int GetNextMissionID(LevelMissionContext context)
	{
		// Pre-increments the shared counter, so each call returns the next unused id and stores it
		// as the new top.
		return ++context.topMissionID;
	}
}
