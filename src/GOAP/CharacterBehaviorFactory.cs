/*
 * Turns a character's Behavior into a root Idle action, with preconditions enqueued in a fixed
 * order and a SwitchBehaviorCondition attached. Every tree begins with IfCellNotEmptyPrecondition
 * and includes IsHealedPrecondition and ConsumePrecondition, though the position of those two
 * differs between trees. The tender tree is the largest, with nine preconditions. The default tree
 * has seven, and the other three have six each.
 */
namespace GOAP
{
	public class CharacterBehaviorFactory
	{
		public static IAction GetBehavior(Character character)
		{
			// LastBehavior is recorded before the switch, so it is updated even for a value that
			// produces no tree.
			character.LastBehavior = character.Behavior;
			switch (character.Behavior)
			{
				case ECharacterBehavior.Default:
				// HoldHosition builds exactly the same tree as Default. Any difference between
				// them comes from the preconditions reading the character at run time.
				case ECharacterBehavior.HoldHosition:
					return DefaultBehavior(character);
				case ECharacterBehavior.TurretSupport:
					return TurretSupportBehavior(character);
				case ECharacterBehavior.TenderSupport:
					return TenderSupportBehavior(character);
				case ECharacterBehavior.ExtinguishFire:
					return FireExtinguishBehavior(character);
				case ECharacterBehavior.FixCarriage:
					return FixCarriageBehavior(character);
			}

			// A behavior value not listed above yields null instead of a tree.
			return null;
		}

		private static IAction DefaultBehavior(Character character)
		{
			var planExecutor = Idle.Instantiate(character);
			planExecutor.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(IsHealedPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ConsumePrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(HoldPositionPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(OnHoldExtinguishPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(OnHoldFixPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(HealZonePrecondition.Instantiate(character));
			// Each tree gets its own SwitchBehaviorCondition instance bound to the same character.
			planExecutor.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			return planExecutor;
		}

		private static IAction TurretSupportBehavior(Character character)
		{
			var planExecutor = Idle.Instantiate(character);
			planExecutor.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(IsHealedPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ConsumePrecondition.Instantiate(character));
			// The turret tree has no attack, extinguish or fix precondition, only turret rotate,
			// reload and shoot after the common ones.
			planExecutor.EnqueuePrecondition(RotateTurretPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ReloadTurretPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ShootTurretPrecondition.Instantiate(character));
			planExecutor.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			return planExecutor;
		}

		private static IAction TenderSupportBehavior(Character character)
		{
			var planExecutor = Idle.Instantiate(character);
			planExecutor.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(IsHealedPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ConsumePrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(AttackPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ExtinguishPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(NoCargoPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(TenderSupportPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(FixPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(AttackOutsidePrecondition.Instantiate(character));
			planExecutor.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			return planExecutor;
		}

		private static IAction FireExtinguishBehavior(Character character)
		{
			var planExecutor = Idle.Instantiate(character);
			planExecutor.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ConsumePrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(IsHealedPrecondition.Instantiate(character));
			// OnAttackedPrecondition receives Default as its behavior argument.
			planExecutor.EnqueuePrecondition(OnAttackedPrecondition.Instantiate(character, ECharacterBehavior.Default));
			planExecutor.EnqueuePrecondition(ExtinguishPrecondition.Instantiate(character));
			// FireManager's NoEntityForParent method is passed as the check, and Default as the
			// behavior argument.
			planExecutor.EnqueuePrecondition(SwitchBehaviorPrecondition.Instantiate(character, Singleton<FireManager>.instance.NoEntityForParent, ECharacterBehavior.Default));
			planExecutor.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			return planExecutor;
		}

		private static IAction FixCarriageBehavior(Character character)
		{
			var planExecutor = Idle.Instantiate(character);
			planExecutor.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(ConsumePrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(OnAttackedPrecondition.Instantiate(character, ECharacterBehavior.Default));
			planExecutor.EnqueuePrecondition(IsHealedPrecondition.Instantiate(character));
			planExecutor.EnqueuePrecondition(FixPrecondition.Instantiate(character));
			// This mirrors the fire tree but passes FixManager's NoEntityForParent as the check.
			planExecutor.EnqueuePrecondition(SwitchBehaviorPrecondition.Instantiate(character, Singleton<FixManager>.instance.NoEntityForParent, ECharacterBehavior.Default));
			planExecutor.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			return planExecutor;
		}
	}
}
