/*
 * Gives a train exit point its logic: on initialization it marks the owner as a destructible
 * TrainExit point and becomes operable, and it stays operable, since nothing else sets the flag.
 * Every other hook is empty, and the constructor does not read its context.
 */
using UnityEngine;

public class TrainExitExtensionLogic : TacticalPointBaseLogicExtension
{
	public TrainExitExtensionLogic(TrainExitExtensionContext context)
	{
	}

	#region implemented abstract members of TacticalPointBaseLogicExtension

	public override void UpdateLogic(float dt, TacticalPoint owner)
	{
	}

	public override void InitLogicWithTacticalPoint(TacticalPoint owner)
	{
		IsOperable = true;
		owner.Kind = ETacticalPointKind.TrainExit;
		owner.Destructible = true;
	}

	public override void OnDestroy(TacticalPoint owner)
	{
	}

	public override void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
	}

	public override void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
	}

	public override void OnPositionChange(Vector3 position, TacticalPoint owner)
	{
	}

	public override void OnDirectionChange(Vector3 direction, TacticalPoint owner)
	{
	}

	#endregion

	#region properties implementation

	public override bool IsOperable { get; protected set; }
	#endregion
}
