/*
 * Checks Planner.FindTacticalPointMoveAndAttackAction, which chooses a tactical point for a given
 * skill and stores a path in the character's MiniGameData. Each test raises one skill to level 1
 * per character. It builds a mini-game graph through
 * TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph, then calls the
 * planner with that skill kind. A non-null result means a point was found, and the last path
 * element must be a given slot of a given node. A null result is expected when the graph has no
 * fitting point.
 */
using GOAP;
using NUnit.Framework;
using System.Linq;

[TestFixture(Category = "FindTacticalPointMoveAndAttackTests")]
public class FindTacticalPointMoveAndAttackTests : BaseTest
{
	public FindTacticalPointMoveAndAttackTests()
	{

	}

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();
	}

	[Test]
	public void RevolverAndTntTest()
	{
		var revolverCharacter = TestHelper.CreateEnemyCharacter("Revolver", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
		// For each character only the skill later passed to the planner is raised to level 1.
		revolverCharacter.RevolverSkill.SkillLevel = 1;
		var tntCharacter = TestHelper.CreateEnemyCharacter("Tnt", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
		tntCharacter.TntSkill.SkillLevel = 1;

		var nodesPathfinder = new NodesPathfinder();
		var miniGame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new[] { revolverCharacter, tntCharacter }, nodesPathfinder);

		var nodes = miniGame.AllNodes;

		// The revolver character starts on the last node. Its path must end at slot 0 of the first
		// node.
		revolverCharacter.MiniGameData.SetCurrentNode(nodes.Last());
		Assert.IsTrue(Planner.FindTacticalPointMoveAndAttackAction(revolverCharacter, ESkillKind.Revolver) != null);
		var path = revolverCharacter.MiniGameData.Target.Path;
		Assert.IsTrue(path.Last() == nodes.First().TacticalPoint.GetSlot(0));

		// The tnt character's path must end at slot 0 of the last node, the node the revolver
		// character started on.
		Assert.IsTrue(Planner.FindTacticalPointMoveAndAttackAction(tntCharacter, ESkillKind.Tnt) != null);
		path = tntCharacter.MiniGameData.Target.Path;
		Assert.IsTrue(path.Last() == nodes.Last().TacticalPoint.GetSlot(0));
	}


	[Test]
	public void RifleTest()
	{
		var rifleCharacter = TestHelper.CreateEnemyCharacter("Rifle", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
		rifleCharacter.RifleSkill.SkillLevel = 1;

		var nodesPathfinder = new NodesPathfinder();
		var miniGame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new[] { rifleCharacter }, nodesPathfinder);

		var nodes = miniGame.AllNodes;

		rifleCharacter.MiniGameData.SetCurrentNode(nodes.Last());
		// Starting on the last node, the rifle character's path must end at slot 0 of that same
		// node.
		Assert.IsTrue(Planner.FindTacticalPointMoveAndAttackAction(rifleCharacter, ESkillKind.Rifle) != null);
		var path = rifleCharacter.MiniGameData.Target.Path;
		Assert.IsTrue(path.Last() == nodes.Last().TacticalPoint.GetSlot(0));
	}

	[Test]
	public void CannoneerAndHardworkerTest()
	{
		var cannoneerCharacter = TestHelper.CreateEnemyCharacter("Cannoneer", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
		cannoneerCharacter.TurretSkill.SkillLevel = 1;
		var hardworkerCharacter = TestHelper.CreateEnemyCharacter("Hardworker", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
		hardworkerCharacter.SurviveSkill.SkillLevel = 1;

		// This test loads a separate mini-game context and passes a position and the number 20 to
		// the graph builder instead of the defaults.
		var miniGameDataUri = "Database/System/TacticalPoints/Model/UnitTestContexts/TurretContextUnitTest";

		var nodesPathfinder = new NodesPathfinder();
		var miniGame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new[] { cannoneerCharacter, hardworkerCharacter }, nodesPathfinder, miniGameDataUri, new UnityEngine.Vector3(-20, 0, -49), 20);

		var nodes = miniGame.AllNodes;
		// Both characters are expected to end at node 1. The survive character is placed first and
		// takes slot 1, and the turret character then takes slot 0.
		var node = nodes[1];

		Assert.IsTrue(Planner.FindTacticalPointMoveAndAttackAction(hardworkerCharacter, ESkillKind.Survive) != null);
		var path = hardworkerCharacter.MiniGameData.Target.Path;
		Assert.IsTrue(path.Last() == node.TacticalPoint.GetSlot(1));

		Assert.IsTrue(Planner.FindTacticalPointMoveAndAttackAction(cannoneerCharacter, ESkillKind.Turret) != null);
		path = cannoneerCharacter.MiniGameData.Target.Path;
		Assert.IsTrue(path.Last() == node.TacticalPoint.GetSlot(0));
	}

	[Test]
	public void NoProperPointForSkillTest()
	{
		var cannoneerCharacter = TestHelper.CreateEnemyCharacter("Cannoneer", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
		cannoneerCharacter.TurretSkill.SkillLevel = 1;

		var nodesPathfinder = new NodesPathfinder();
		var miniGame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new[] { cannoneerCharacter }, nodesPathfinder);

		// The default graph has no point that fits the turret skill, so the planner returns null.
		Assert.IsTrue(Planner.FindTacticalPointMoveAndAttackAction(cannoneerCharacter, ESkillKind.Turret) == null);
	}
}
