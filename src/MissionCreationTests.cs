/*
 * Checks that two mission factories create missions with the matching MissionType.
 */
using NUnit.Framework;
using GameLogic;

[TestFixture]
public class MissionCreationTests : BaseTest
{
	[Test]
	public void ComparationMissionTypeTest()
	{
		Assert.AreEqual(EMissionType.AllEnemiesDead, AllEnemiesDeadMission.Create().MissionType);
		Assert.AreEqual(EMissionType.SaveTrain, SaveTrainMission.Create().MissionType);
	}
}
