/*
 * Checks that spawning a character on a freshly created train marks the grid cell CarriageManager
 * reports for it as occupied.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class MoveExtendedTests : BaseTest
{

	public MoveExtendedTests() : base() {}
	
	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();
		TestHelper.CreateTrain(100f, 5, 3, 3, Train.ECarriageAlignType.Fixed);

	}
	[Test]
	public void FreeCellCheck()
	{
		var character = TestHelper.CreateAllyCharacter("Mr.Anderson", 10, 6, 6, 10, false);

		Train.userTrain.SpawnCharacter(character);
		var cell1 = CarriageManager.instance.FindCurrentCell(character);
		cell1.IsOccupiedByCharacter();
		Assert.IsTrue(cell1.IsOccupiedByCharacter());
	}
}
