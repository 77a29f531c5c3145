/// <summary>
/// Gives each visitor an empty virtual Visit overload per concrete state type, so a subclass
/// overrides only the states it reacts to and ignores the rest. Dispatch is double: a state's
/// Accept calls visitor.Visit(this), and because this has the state's own static type there, C#
/// overload resolution picks the matching method here. No overload exists for ComplexState or
/// BaseState; ComplexState forwards to the states it holds instead. A new state type needs a method
/// declared on IStateVisitor and an empty one here, or this class stops compiling.
/// </summary>
public abstract class BaseStateVisitor : IStateVisitor
{
	#region IStateVisitor Members

	protected BaseStateVisitor()
	{
	}
	
	public virtual void Visit(NoneState state)
	{
	}
	
	public virtual void Visit(IdleState state)
	{
	}
	
	public virtual void Visit(ConsumeState state)
	{
	}
	
	public virtual void Visit(DeathState state)
	{
	}
	
	public virtual void Visit(PrepareDeathState state)
	{
	}
	
	public virtual void Visit(WalkState state)
	{
	}
	
	public virtual void Visit(RunState state)
	{
	}
	
	public virtual void Visit(TurnState state)
	{
	}
	
	public virtual void Visit(TrotState state)
	{
	}
	
	public virtual void Visit(RearState state)
	{
	}
	
	public virtual void Visit(StunState state)
	{
	}
	
	public virtual void Visit(KnifeAttackState state)
	{
	}
	

	public virtual void Visit(AxeAttackState state)
	{
	}
	
	public virtual void Visit(FistsAttackState state)
	{
	}

	public virtual void Visit(CudgelAttackState state)
	{
	}

	public virtual void Visit(CannonTurretPrepareState state)
	{
	}
	
	public virtual void Visit(PistolShotState state)
	{
	}
	
	public virtual void Visit(RifleShotState state)
	{
	}
	
	public virtual void Visit(PrepareMeleeState state)
	{
	}
	
	public virtual void Visit(PreparePistolShotState state)
	{
	}
	
	public virtual void Visit(PrepareRifleShotState state)
	{
	}

	public virtual void Visit(PrepareThrowState state)
	{
	}
	
	public virtual void Visit(ThrowState state)
	{
	}
	
	public virtual void Visit(DirectThrowState state)
	{
	}
	
	public virtual void Visit(ReloadState state)
	{
	}
	
	public virtual void Visit(CannonTurretReloadState state)
	{
	}
	
	public virtual void Visit(HowitzerTurretPrepareState state)
	{
	}
	
	public virtual void Visit(CannonTurretShotState state)
	{
	}
	
	public virtual void Visit(CannonTurretAdvancedShotState state)
	{
	}

	public virtual void Visit(HowitzerTurretReloadState state)
	{
	}
	
	public virtual void Visit(HowitzerTurretShotState state)
	{
	}
	
	public virtual void Visit(GatlingTurretPrepareState state)
	{
	}
	
	public virtual void Visit(GatlingTurretReloadState state)
	{
	}
	
	public virtual void Visit(GatlingTurretShotState state)
	{
	}
	
	public virtual void Visit(ReloadMedkitState state)
	{
	}
	
	public virtual void Visit(FixState state)
	{
	}

	public virtual void Visit(BoostingState state)
	{
	}

	public virtual void Visit(JointFixState state)
	{
	}

	public virtual void Visit(ExtinguishState state)
	{
	}

	public virtual void Visit(DetachState state)
	{
	}
		
	public virtual void Visit(HealState state)
	{
	}
	
	public virtual void Visit(ChangeCarriageState state)
	{
	}
	
	public virtual void Visit(EnterTrainState state)
	{
	}

	public virtual void Visit(WalkAndShootSate state)
	{
	}

	public virtual void Visit(UnderRepairState state)
	{
	}
	
	public virtual void Visit(UnderTreatmentState state)
	{
	}
	
	public virtual void Visit(EnabledState state)
	{
	}
	
	public virtual void Visit(DisabledState state)
	{
	}
	
	public virtual void Visit(CollectCoalState state)
	{
	}
	
	public virtual void Visit(LoadCoalState state)
	{
	}

	public virtual void Visit(SitState state)
	{
	}

	public virtual void Visit(StandState state)
	{
	}

	public virtual void Visit(RegularState state)
	{
	}

	public virtual void Visit(BrakingState state)
	{
	}

	public virtual void Visit(HandleBrakingState state)
	{
	}

	public virtual void Visit(EngineSpeedUpState state)
	{
	}
	
	public virtual void Visit(WhistleState state)
	{
	}

	public virtual void Visit(CarriageRollState state)
	{
	}

	public virtual void Visit(CarriageStopState state)
	{
	}

	public virtual void Visit(CarriageDetachedState state)
	{
	}

	public virtual void Visit(MissionCompleteState state)
	{
	}

	public virtual void Visit(MissionFailedState state)
	{
	}

	public virtual void Visit(MissionInProgressState state)
	{
	}

	public virtual void Visit(MissionSatisfiedState state)
	{
	}

	public virtual void Visit(PrepareBowState state)
	{
	}

	public virtual void Visit(BowAttackState state)
	{
	}

	public virtual void Visit(BowReloadState state)
	{
	}
	
	public virtual void Visit(WMTrainMarkerMoveState state)
	{
	}
	
	public virtual void Visit(WMTrainMarkerStopState state)
	{
	}
	#endregion
}
