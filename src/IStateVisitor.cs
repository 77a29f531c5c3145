/// <summary>
/// Visitor over the concrete state classes, with one Visit overload per class, so handling is
/// picked by the state's type without casts. The overloads cover character states such as idle,
/// movement, shooting, melee, throwing, reloading, fixing and healing. They also cover cannon,
/// howitzer and gatling turret states, train and carriage states, mission states and world map
/// train marker states. Each implementer must supply every overload, so a new state class needs a
/// Visit here and in each implementer.
/// </summary>
public interface IStateVisitor
{
    void Visit(NoneState state);
    void Visit(IdleState state);
    void Visit(DeathState state);
    void Visit(ConsumeState state);
    void Visit(PrepareDeathState state);
    
    void Visit(WalkState state);
    void Visit(TrotState state);
    void Visit(RunState state);
    void Visit(TurnState state);
    void Visit(StunState state);
    void Visit(RearState state);

    void Visit(PistolShotState state);
    void Visit(RifleShotState state);

    void Visit(PrepareMeleeState state);
    void Visit(PreparePistolShotState state);
    void Visit(PrepareRifleShotState state);
    void Visit(PrepareThrowState state);
    void Visit(PrepareBowState state);
    
    void Visit(BowAttackState state);
    void Visit(KnifeAttackState state);
    void Visit(AxeAttackState state);
    void Visit(FistsAttackState state);
    void Visit(CudgelAttackState state);

    void Visit(CannonTurretPrepareState state);
    void Visit(CannonTurretShotState state);
    void Visit(CannonTurretAdvancedShotState state);
    void Visit(CannonTurretReloadState state);

    void Visit(HowitzerTurretPrepareState state);
    void Visit(HowitzerTurretReloadState state);
    void Visit(HowitzerTurretShotState state);

    void Visit(GatlingTurretPrepareState state);
    void Visit(GatlingTurretReloadState state);
    void Visit(GatlingTurretShotState state);

    void Visit(ThrowState state);
    void Visit(DirectThrowState state);
    
    void Visit(ReloadState state);
    void Visit(BoostingState state);

    void Visit(ReloadMedkitState state);
    void Visit(BowReloadState state);
    
    void Visit(FixState state);
    void Visit(JointFixState state);
    void Visit(ExtinguishState state);
    void Visit(DetachState state);
	void Visit(HealState state);
	void Visit(ChangeCarriageState state);
	void Visit(EnterTrainState state);
	void Visit(WalkAndShootSate state);
    void Visit(UnderRepairState state);
    void Visit(UnderTreatmentState state);
    void Visit(EnabledState state);
    void Visit(DisabledState state);
    void Visit(CollectCoalState state);
    void Visit(LoadCoalState state);
    void Visit(SitState state);
    void Visit(StandState state);
    void Visit(RegularState state);
    void Visit(WhistleState state);
    void Visit(BrakingState state);
    void Visit(HandleBrakingState state);
    void Visit(EngineSpeedUpState state);
    void Visit(CarriageRollState state);
    void Visit(CarriageStopState state);
    void Visit(CarriageDetachedState state);
    
    void Visit(MissionCompleteState state);
    void Visit(MissionFailedState state);
    void Visit(MissionInProgressState state);
    void Visit(MissionSatisfiedState state);

    void Visit(WMTrainMarkerMoveState state);
    void Visit(WMTrainMarkerStopState state);
}
