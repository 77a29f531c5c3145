/*
 * Defines the common base of every state: each holds an EState ID, may chain to a nested state,
 * and is reached by visitors through Accept. The nested Factory class builds one shared instance
 * of each state in its static constructor, after first publishing a random token in CreationToken.
 * Each subclass's Create compares its argument with that token and returns null on a mismatch, so
 * callers that do not know the token get nothing. States are read through the Factory fields, for
 * example BaseState.Factory.Walk, and the first access to any of them runs the whole construction.
 */
using UnityEngine;

[System.Serializable]
public abstract class BaseState
{
	/// <summary>
	/// Holds the shared state instances; every field is readonly and assigned once in the static
	/// constructor below, so all callers share these same objects.
	/// </summary>
	public static class Factory
	{
		private static readonly int Token;


		static Factory()
		{
			// With int arguments Random.Range excludes the upper bound, so the token lies in
			// [int.MinValue, int.MaxValue).
			Token = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			// Must come before every Create call below: each Create compares against CreationToken
			// and returns null whenever it holds a different value.
			BaseState.CreationToken = Token;
			
			None = NoneState.Create(Token);
			Idle = IdleState.Create(Token);
			Consume = ConsumeState.Create(Token);
			Death = DeathState.Create(Token);
			PrepareDeath = PrepareDeathState.Create(Token);
			Walk = WalkState.Create(Token);
			Trot = TrotState.Create(Token);
			Run = RunState.Create(Token);
			Turn = TurnState.Create(Token);
			Rear = RearState.Create(Token);
			Stun = StunState.Create(Token);
			PistolShot = PistolShotState.Create(Token);
			RifleShot = RifleShotState.Create(Token);
			Sit = SitState.Create(Token);
			Stand = StandState.Create(Token);
			PrepareMelee = PrepareMeleeState.Create(Token);
			PrepareRifleShot = PrepareRifleShotState.Create(Token);
			PreparePistolShot = PreparePistolShotState.Create(Token);
			PrepareThrow = PrepareThrowState.Create(Token);
			PrepareBow = PrepareBowState.Create(Token);
			KnifeAttack = KnifeAttackState.Create(Token);
			FistsAttack = FistsAttackState.Create(Token);
			AxeAttack = AxeAttackState.Create(Token);
			CudgelAttack = CudgelAttackState.Create(Token);
			BowAttack = BowAttackState.Create(Token);
			CannonTurretPrepare = CannonTurretPrepareState.Create(Token);
			CannonTurretShot = CannonTurretShotState.Create(Token);
			CannonAdvancedTurretShot = CannonTurretAdvancedShotState.Create(Token);
			CannonTurretReload = CannonTurretReloadState.Create(Token);
			GatlingTurretPrepapre = GatlingTurretPrepareState.Create(Token);
			GatlingTurretShot = GatlingTurretShotState.Create(Token);
			GatlingTurretReload = GatlingTurretReloadState.Create(Token);
			HowitzerTurretPrepare = HowitzerTurretPrepareState.Create(Token);
			HowitzerTurretShot = HowitzerTurretShotState.Create(Token);
			HowitzerTurretReload = HowitzerTurretReloadState.Create(Token);
			Throw = ThrowState.Create(Token);
			DirectThrow = DirectThrowState.Create(Token);
			Reload = ReloadState.Create(Token);
			ReloadMedkit = ReloadMedkitState.Create(Token);
			BowReload = BowReloadState.Create(Token);
			Fix = FixState.Create(Token);
			Boosting = BoostingState.Create(Token);
			JointFix = JointFixState.Create(Token);
			Extinguish = ExtinguishState.Create(Token);
			Detach = DetachState.Create(Token);
			Heal = HealState.Create(Token);
			ChangeCarriage = ChangeCarriageState.Create(Token);
			EnterTrain = EnterTrainState.Create(Token);
			// Walk and Reload are assigned above, so this composite holds those same shared
			// instances; placed earlier, it would receive nulls, which ComplexState.Accept skips
			// without any error.
			WalkAndReload = ComplexState.Create(Token, Walk, Reload);
			// Unlike WalkAndReload, this builds a new WalkState and gives it a separate, freshly
			// created ReloadState as its second argument instead of reusing Factory.Reload.
			WalkAndReloadEx = WalkState.Create(Token, ReloadState.Create(Token));
			WalkAndShoot = WalkAndShootSate.Create(Token);
			UnderRepair = UnderRepairState.Create(Token);
			UnderTreatment = UnderTreatmentState.Create(Token);
			Enabled = EnabledState.Create(Token);
			Disabled = DisabledState.Create(Token);
			CollectCoal = CollectCoalState.Create(Token);
			LoadCoal = LoadCoalState.Create(Token);

			TrainEngineRegular = RegularState.Create(Token);
			TrainEngineBraking = BrakingState.Create(Token);
			TrainEngineHandleBraking = HandleBrakingState.Create(Token);
			TrainEngineWhistle = WhistleState.Create(Token);
			EngineSpeedUp = EngineSpeedUpState.Create(Token);

			CarriageRoll = CarriageRollState.Create(Token);
			CarriageStop = CarriageStopState.Create(Token);
			CarriageDetached = CarriageDetachedState.Create(Token);
			MissionComplete = MissionCompleteState.Create(Token);
			MissionFailed = MissionFailedState.Create(Token);
			MissionSatisfied = MissionSatisfiedState.Create(Token);
			MissionInProgress = MissionInProgressState.Create(Token);

			WorldMapMarkerMove = WMTrainMarkerMoveState.Create(Token);
			WorldMapMarkerStop = WMTrainMarkerStopState.Create(Token);
		}

		public static readonly NoneState None;
		public static readonly IdleState Idle;
		public static readonly ConsumeState Consume;

		public static readonly DeathState Death;
		public static readonly PrepareDeathState PrepareDeath;

		public static readonly WalkState Walk;
		public static readonly TrotState Trot;
		public static readonly RunState Run;
		public static readonly TurnState Turn;
		public static readonly RearState Rear;
		public static readonly StunState Stun;
		public static readonly PistolShotState PistolShot;
		public static readonly RifleShotState RifleShot;

		public static readonly PrepareMeleeState PrepareMelee;
		public static readonly PrepareRifleShotState PrepareRifleShot;
		public static readonly PreparePistolShotState PreparePistolShot;
		public static readonly PrepareThrowState PrepareThrow;
		public static readonly PrepareBowState PrepareBow;
		public static readonly BowAttackState BowAttack;
		public static readonly KnifeAttackState KnifeAttack;
		public static readonly FistsAttackState FistsAttack;
		public static readonly AxeAttackState AxeAttack;
		public static readonly CudgelAttackState CudgelAttack;

		public static readonly ThrowState Throw;
		public static readonly DirectThrowState DirectThrow;
		public static readonly ReloadState Reload;
		public static readonly ReloadMedkitState ReloadMedkit;
		public static readonly BowReloadState BowReload;
		public static readonly FixState Fix;
		public static readonly BoostingState Boosting;
		public static readonly JointFixState JointFix;
		public static readonly ExtinguishState Extinguish;
		public static readonly DetachState Detach;
		public static readonly HealState Heal;
		public static readonly ChangeCarriageState ChangeCarriage;
		public static readonly EnterTrainState EnterTrain;
		public static readonly ComplexState WalkAndReload;
		public static readonly WalkState WalkAndReloadEx;
		public static readonly WalkAndShootSate WalkAndShoot;
		public static readonly UnderRepairState UnderRepair;
		public static readonly UnderTreatmentState UnderTreatment;
		public static readonly EnabledState Enabled;
		public static readonly DisabledState Disabled;
		public static readonly CollectCoalState CollectCoal;
		public static readonly LoadCoalState LoadCoal;

		public static readonly SitState Sit;
		public static readonly StandState Stand;
		public static readonly CannonTurretPrepareState CannonTurretPrepare;
		public static readonly CannonTurretShotState CannonTurretShot;
		public static readonly CannonTurretAdvancedShotState CannonAdvancedTurretShot;
		public static readonly CannonTurretReloadState CannonTurretReload;
		public static readonly GatlingTurretPrepareState GatlingTurretPrepapre;
		public static readonly GatlingTurretShotState GatlingTurretShot;
		public static readonly GatlingTurretReloadState GatlingTurretReload;
		public static readonly HowitzerTurretPrepareState HowitzerTurretPrepare;
		public static readonly HowitzerTurretShotState HowitzerTurretShot;
		public static readonly HowitzerTurretReloadState HowitzerTurretReload;

		public static readonly EngineSpeedUpState EngineSpeedUp;

		public static readonly CarriageStopState CarriageStop;
		public static readonly CarriageRollState CarriageRoll;
		public static readonly CarriageDetachedState CarriageDetached;
		public static readonly MissionCompleteState MissionComplete;
		public static readonly MissionFailedState MissionFailed;
		public static readonly MissionInProgressState MissionInProgress;
		public static readonly MissionSatisfiedState MissionSatisfied;

		public static readonly RegularState TrainEngineRegular;
		public static readonly BrakingState TrainEngineBraking;
		public static readonly HandleBrakingState TrainEngineHandleBraking;
		public static readonly WhistleState TrainEngineWhistle;
		public static readonly WMTrainMarkerMoveState WorldMapMarkerMove;
		public static readonly WMTrainMarkerStopState WorldMapMarkerStop;
	}

	/// <summary>
	/// Chains this state to nestedState: the new object ends with both IsHead and IsNestedState
	/// true, while the state passed in gets IsNestedState only. nestedState must not be null,
	/// because its property is set right after the assignment.
	/// </summary>
	protected  BaseState(EState stateID, BaseState nestedState)
		:this(stateID)
	{
		if (!IsNestedState)
		{
			IsHead = true;
			IsNestedState = true;
		}

		NestedState = nestedState;
		// IsNestedState has a private setter; this works on another instance because the code is
		// inside BaseState.
		NestedState.IsNestedState = true;
	}

	/// <summary>
	/// Leaves StateID at the default EState value and the nested chain empty.
	/// </summary>
	protected BaseState()
	{
	}

	protected BaseState(EState stateID)
	{
		StateID = stateID;
	}

	/// <summary>
	/// Holds the Factory token once the static constructor has run; subclasses read it in Create,
	/// and only code inside BaseState can assign it.
	/// </summary>
	protected static int CreationToken { get; private set; }

	/// <summary>
	/// Next state in the chain, set only by the chaining constructor; null for states built any
	/// other way.
	/// </summary>
	private BaseState NestedState
	{
		get;
		set;
	}

	/// <summary>
	/// Assigned only by the constructors, so a state's ID stays fixed after construction.
	/// </summary>
	public EState StateID
	{
		get; 
		private set;
	}
	
	/// <summary>
	/// Determines whether this instance is a head state. Nested states are always not head states.
	/// </summary>
	/// <value><c>true</c> if this instance is head state; otherwise, <c>false</c>.</value>
	public bool IsHead
	{
		get;
		private set;
	}
	
	/// <summary>
	/// True for both the head and the inner state of a chain; the head has IsHead true as well, the
	/// inner state does not.
	/// </summary>
	public bool IsNestedState
	{
		get;
		private set;
	}
		
	/// <summary>
	/// Visits nothing for this object itself and only forwards to the nested state's own Accept.
	/// The shown subclasses override Accept with visitor.Visit(this) and do not call this version.
	/// </summary>
	public virtual void Accept(IStateVisitor visitor)
	{
		if (NestedState != null)
			NestedState.Accept(visitor);
	}
}
