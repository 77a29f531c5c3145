/*
 * Tests PreconditionFactory in two ways. Single kinds must map to their precondition classes, with
 * None giving null. InstantiatePreconditionsChain must append one precondition per non-None kind,
 * in order, and return false for a null chain or for a null character with an empty chain. The
 * last test builds enemies from one context with and without a chain prefab and compares the root
 * action's chain with fixed type lists.
 */
using GOAP;
using NUnit.Framework;

[TestFixture]
public class PreconditionFactoryTests : BaseTest
{
	/// <summary>
	/// Resource path of the prefab whose chain replaces the default one in the capture test.
	/// </summary>
	private const string PreconditionsChainPrefabUri = "Database/System/Characters/Behaviours/UnitTestContexts/UnitTestBehaviour";

	private Character _enemy;

	[SetUp]
	public override void SetupTest() {
		base.SetupTest();
		_enemy = TestHelper.CreateEnemyCharacter("Guinea Pig", 15, 10, 10, 10);
	}

	[Test]
	public void ParticularPreconditionInstantiationTest() {
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.None) == null);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyAttackAndMove) is EnemyAttackAndMovePrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyAttackSupport) is EnemyAttackSupportPrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly) is EnemyCheckSkillsFindTargetsAccordinglyPrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyEnterCarriage) is EnemyEnterCarriagePrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyTurretSupport) is EnemyTurretSupportPrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyUseShelter) is EnemyUseShelterPrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyWaitForTheTrain) is EnemyWaitForTheTrainPrecondition);
		Assert.IsTrue(PreconditionFactory.InstantiatePrecondition(_enemy, EPreconditionKind.EnemyWorkInBoostPoint) is EnemyWorkInBoostPointPrecondition);
	}
	
	[Test]
	public void PreconditionChainInstantiationTest() {		
		// The same Idle action is reused for every call, so each chain is appended after
		// everything the earlier calls added.
		var idle = Idle.Instantiate(_enemy);
		CheckPreconditionChainInstantiation(idle, new [] {
			EPreconditionKind.EnemyAttackAndMove, 
			EPreconditionKind.EnemyEnterCarriage,
			EPreconditionKind.EnemyUseShelter
		}, _enemy, true);			
		CheckPreconditionChainInstantiation(idle, new[] {
			EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly
		}, _enemy, true);
		CheckPreconditionChainInstantiation(idle, new [] {
			EPreconditionKind.EnemyAttackAndMove, 	
			EPreconditionKind.None,
			EPreconditionKind.EnemyUseShelter
		}, _enemy, true);			
		CheckPreconditionChainInstantiation(idle, new [] {
			EPreconditionKind.EnemyAttackAndMove, 	
			EPreconditionKind.None
		}, _enemy, true);			
		CheckPreconditionChainInstantiation(idle, new [] {
			EPreconditionKind.None
		}, _enemy, true);			
		CheckPreconditionChainInstantiation(idle, new EPreconditionKind[0], _enemy, true);
		// With an empty chain the check loop never runs, so the null character reaches only the
		// factory, which must return false and add nothing.
		CheckPreconditionChainInstantiation(idle, new EPreconditionKind[0], null, false);
		CheckPreconditionChainInstantiation(idle, null, _enemy, false);
		// Adding a precondition directly raises the count by one, so the following chains must
		// land after it.
		idle.EnqueuePrecondition(EnemyPatrolPrecondition.Instantiate(_enemy));
		CheckPreconditionChainInstantiation(idle, new [] {
			EPreconditionKind.EnemyAttackAndMove, 
			EPreconditionKind.EnemyEnterCarriage,
			EPreconditionKind.None,
			EPreconditionKind.EnemyUseShelter
		}, _enemy, true);			
		CheckPreconditionChainInstantiation(idle, new [] {
			EPreconditionKind.EnemyAttackAndMove, 	
			EPreconditionKind.None,
			EPreconditionKind.EnemyEnterCarriage,
			EPreconditionKind.None,
			EPreconditionKind.EnemyUseShelter
		}, _enemy, true);			
	}

	/// <summary>
	/// Compares the count growth with the number of non-None kinds, then walks the chain. Each None
	/// bumps emptyCount, so later kinds map to index j + previousPrecondCount - emptyCount. For
	/// example, with {AttackAndMove, None, UseShelter} on an action holding 4 preconditions, j=0
	/// checks index 4, j=1 is None, and j=2 checks 2 + 4 - 1 = 5.
	/// </summary>
	private static void CheckPreconditionChainInstantiation(IAction action, EPreconditionKind[] chain, Character character, bool resutl) {
		var previousPrecondCount = action.PreconditionsCount;
		Assert.AreEqual(PreconditionFactory.InstantiatePreconditionsChain(action, chain, character), resutl);
		var chainInstantiatedCount = chain != null ? GetChainInstantiatedCount(chain) : 0;
		Assert.AreEqual(action.PreconditionsCount, previousPrecondCount + chainInstantiatedCount);
		var j = 0;
		var emptyCount = 0;
		var k = chain != null ? chain.Length : 0;
		for (; j < k; j++) {
			// This fresh instance is used only for its type, and a null result is accepted only
			// for None.
			var precond = PreconditionFactory.InstantiatePrecondition(character, chain[j]);
			if (precond != null) {
				Assert.AreEqual(precond.GetType(), action.GetPrecondition(j + previousPrecondCount - emptyCount).GetType());
			} else {
				Assert.AreEqual(chain[j], EPreconditionKind.None);
				emptyCount++;
			}
		}
	}

	/// <summary>
	/// Counts the kinds other than None, which is how many preconditions a chain should add.
	/// </summary>
	private static int GetChainInstantiatedCount(EPreconditionKind[] chain) {
		var result = 0;
		for (int i = 0, j = chain.Length; i < j; ++i)
		    if (chain[i] != EPreconditionKind.None)
		        result++;
		return result;
	}
	
	/// <summary>
	/// Without a prefab, the root action holds the thirteen types listed first. With the prefab it
	/// holds the eight listed second, where EnemyUseShelter comes before
	/// EnemyCheckSkillsFindTargetsAccordingly.
	/// </summary>
	[Test]
	public void EnemyCharacterCaptureTheTrainPreconditionsChainTest() {
	    var context = TestHelper.CreateEnemyCharacterContext("Boklas", 15, 10, 10, 10);
	    var enemy = Character.Factory.Instance.CreateModel(context);
	    Planner.instance.CaptureTrain(enemy);
	    CheckPreconditonsChainForCharacter(enemy, new [] {
            typeof(IsStunedPrecondition),
		    typeof(EnemyCheckSkillsFindTargetsAccordinglyPrecondition),
		    typeof(EnemyUseShelterPrecondition),
		    typeof(EnemyEnterCarriagePrecondition),
		    typeof(EnemyWaitForTheTrainPrecondition),
		    typeof(EnemyAttackAndMovePrecondition),
		    typeof(EnemyTurretSupportPrecondition),
		    typeof(EnemyAttackSupportPrecondition),
		    typeof(IsEnemyHealedPrecondition),
		    typeof(AttackPrecondition),
		    typeof(EnemyDetachPrecondition),
		    typeof(EnemyPatrolPrecondition),
		    typeof(IfCellNotEmptyPrecondition),
		});
        
        // The same context is reused, so the second enemy differs from the first only by this
        // prefab.
        context.preconditionsChainPrefab = new GameObjectKeeper{ goURI = PreconditionsChainPrefabUri };
        enemy = Character.Factory.Instance.CreateModel(context);
        Planner.instance.CaptureTrain(enemy);
        CheckPreconditonsChainForCharacter(enemy, new [] {
            typeof(IsStunedPrecondition),
		    typeof(EnemyUseShelterPrecondition),
		    typeof(EnemyCheckSkillsFindTargetsAccordinglyPrecondition),
		    typeof(IsEnemyHealedPrecondition),
		    typeof(AttackPrecondition),
		    typeof(EnemyDetachPrecondition),
		    typeof(EnemyPatrolPrecondition),
		    typeof(IfCellNotEmptyPrecondition),
		});
	}
	
	/// <summary>
	/// Requires the exact count and order: index i of the root action's chain must have type
	/// preconditionsTypes[i].
	/// </summary>
	private static void CheckPreconditonsChainForCharacter(Character character, System.Type[] preconditionsTypes) {
        var action = Planner.instance.ActionsByCharacter(character, false, true).rootAction;
        var preconditionsCount = action.PreconditionsCount;
        Assert.AreEqual(preconditionsCount, preconditionsTypes.Length);
        for (var i = 0; i < preconditionsCount; i++) {
            Assert.AreEqual(action.GetPrecondition(i).GetType(), preconditionsTypes[i]);
        }
	}
}
