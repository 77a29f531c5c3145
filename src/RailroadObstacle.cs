/*
 * Models an obstacle on the railroad that the player's train hits, drags along and wears down.
 * Each Update dispatches on State: CheckCollision waits until the locomotive's offset front is
 * close enough, CalculateCollision turns train and obstacle momentum into per-second HP losses for
 * both sides over a computed collision time, UpdateDrag carries the obstacle with the train until
 * that time runs out, and UpdateDestruction keeps draining HP with the train stopped. Destruction
 * ends when its countdown ends or every enemy of the tied mini-game is killed. Writing a
 * non-positive Hp tears the obstacle down through the setter.
 */
using System.Collections.Generic;
using UnityEngine;

public class RailroadObstacle : TypedModel<RailroadObstacleContext, RailroadObstacle>
{
	/// <summary>
	/// Disappearing has no branch in Update, so once it is set the obstacle does nothing more per
	/// frame.
	/// </summary>
	public enum EState
	{
		CheckCollision = 0x0,
		Dragging = 0x1,
		Destruction = 0x2,
		Disappearing = 0x3
	}


	public EState State { get; private set;}

	public float BaseHP { get; private set;}

	public float DestructionTime { get; private set;}

	public Vector3 ObstacleRailroadDirection { get; set;}

	public float ResistantForce { get; private set;}

	public float Mass { get; private set;}

	/// <summary>
	/// Set to true once dragging ends and the destruction countdown starts; nothing here resets it.
	/// </summary>
	public bool showUITimeLife;
	int _miniGameId;
	int _expectedKilledEnemies;
	int _killedEnemies;
	/// <summary>
	/// With no mini-game found, or before Prepare runs, both counters are zero, so this is already
	/// true and UpdateDestruction ends on its first frame.
	/// </summary>
	private bool IsEnemyAbsent { get { return _killedEnemies >= _expectedKilledEnemies; } }

	float _hp = 0f;
	public float Hp
	{
		get
		{
			return _hp;
		}

		private set
		{
			_hp = value;
			// Teardown runs on any write of zero or less while Id is not -1; positive writes only
			// store the value.
			if(value <= 0f && Id != -1)
			{
				// Pairs with the subscription made in Prepare.
				Singleton<CharacterManager>.instance.OnCharacterKilled -= OnRemoveCharacter;
				Singleton<Landscape>.instance.obstaclePresent = false;
				Train.userTrain.IsBrakingByObstacle = false;
				Singleton<RailroadObstacleManager>.instance.Remove(this);
				if (!RailroadObstacleTest.isTesting)
				{
					ShowDialogAboutDriverInLocomotive ();
				}
				Destroy();
			}
		}
	}

	/// <summary>
	/// Resets the kill counters and sums enemies over every node of the mini-game with this id;
	/// nodes holding 3 and 2 enemies give 5 expected kills. It subscribes to kill events only when
	/// that mini-game exists.
	/// </summary>
	public void Prepare(int miniGameId)
	{
		_killedEnemies = 0;
		_expectedKilledEnemies = 0;
		_miniGameId = miniGameId;
		var miniGame = Singleton<MiniGameManager>.instance.GetById(_miniGameId);
		if (miniGame != null)
		{
			foreach(var node in miniGame.AllNodes)
			{
				_expectedKilledEnemies += node.enemies.Count;
			}

			Singleton<CharacterManager>.instance.OnCharacterKilled += OnRemoveCharacter;
		}
	}

	/// <summary>
	/// Counts only characters whose MiniGameData carries this obstacle's mini-game id.
	/// </summary>
	private void OnRemoveCharacter(Character character)
	{
		if (character.MiniGameData != null && character.MiniGameData.MiniGameId == _miniGameId)
		{
			_killedEnemies++;
		}
	}

	private float _minHpForExist;

	public override void Update(float dTime)
	{
		// The ray is drawn only for debugging and changes no state.
		var offset = Quaternion.LookRotation(_loco.Direction) * new Vector3(0, 0, _loco.armorUpgrade.LocomotiveCollisionOffset);
		Debug.DrawRay(_loco.Data.RailroadFrontPosition + offset, Vector3.up*5, Color.cyan);

		switch (State)
		{
		case EState.CheckCollision:
			CheckCollision();
			break;
		case EState.Dragging:
			UpdateDrag(dTime);
			break;
		case EState.Destruction:
			UpdateDestruction(dTime);
			break;
		}
	}

	/// <summary>
	/// The front point is the locomotive's railroad front plus the armor collision offset along its
	/// facing, shifted by the railroad position. The collision is computed once, because
	/// CalculateCollision leaves this state.
	/// </summary>
	void CheckCollision()
	{
		var posOffset = Vector3.zero;
		Position -= posOffset;

		var offset = Quaternion.LookRotation(_loco.Direction) * new Vector3(0, 0, _loco.armorUpgrade.LocomotiveCollisionOffset);
		var frontPos = _loco.Data.RailroadFrontPosition + offset + Singleton<Landscape>.instance.Railroad.Position;
		float distToObstacle = Vector3.Distance(frontPos, Position);
		// "слишком близко"
		float r = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.obstacleCollisionDist;
		if (distToObstacle > r)
		{
			return;
		}
		CalculateCollision();
	}

	/// <summary>
	/// Treats the hit as inelastic: vInst = m*v/(m+M). A train of mass 60000 at speed 10 against
	/// the default 30000 obstacle gives 600000/90000 ≈ 6.67. Collision time is vInst over the net
	/// acceleration, taken as absolute so a net force below the resistance still yields a positive
	/// time.
	/// </summary>
	void CalculateCollision()
	{

		_train.IsBrakingByObstacle = true;
		_movement.hasCollisionWithObstacle = true;

		float v = _train.Speed;
		float m = _train.Mass;
		float mTotal = _train.Mass + Mass;
		float vInst = m * v / mTotal;
		_train.SetInstantaneousSpeed(vInst);

		// Сила препятствует движению. Если её не преодолеть, то движения не будет
		float F = _train.Movement.MovementForce(m) - ResistantForce;
		float a = F * 100 / mTotal;
		_collisionTime = vInst / a;
		_collisionTime = Mathf.Abs(_collisionTime);

		// Each side is hurt by momentum: the obstacle by the train's momentum times RamRatio, the
		// locomotive by the obstacle mass times train speed. MomentumToHpRatio converts both to
		// HP, and dividing by the collision time gives per-second rates.
		float trainDmg = m * v * _loco.RamRatio;
		float obstacleDmg = Mass * v;

		// отношению импульса к кол-ву HP, которое этот импульс отнимает
        float ratioToHp = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.MomentumToHpRatio;
		float trainDmgHP = trainDmg / ratioToHp;
        float obstacleDmgHP = obstacleDmg / ratioToHp;

		_locoHPlossPerSec = obstacleDmgHP / _collisionTime;
		_obstacleHPlossPerSec = trainDmgHP / _collisionTime;

		State = EState.Dragging;
	}

	/// <summary>
	/// Each frame moves the obstacle by the train's velocity and applies both losses scaled by
	/// dTime. Dragging continues while time remains and HP stays positive.
	/// </summary>
	void UpdateDrag(float dTime)
	{
		var offset = Vector3.zero;

		offset = _train.Velocity;
		Position += offset;
		_collisionTime -= dTime;

		_loco.AcceptDamage(_locoHPlossPerSec * dTime, false, Position);
		Hp -= _obstacleHPlossPerSec * dTime;

		if(_collisionTime > 0 && Hp > 0)
			return;

		// The Hp setter has already torn the obstacle down.
		if(Hp <= 0f)
		{
			State = EState.Disappearing;
			return;
		}

		// MinHpForExist is a fraction of the starting HP; with defaults 1000 * 0.1 = 100.
		var hpLimit = BaseHP*_minHpForExist;
		if(Hp <= hpLimit)
		{
			State = EState.Disappearing;
		}

		showUITimeLife = true;
		// The countdown is remaining HP times HpToSeconds, and the rate is chosen to drain HP
		// exactly over it: 400 HP * 0.3 = 120 s, so 400/120 ≈ 3.33 HP per second.
		DestructionTime = Hp * _hpToSecondsRatio;
		_obstacleHPlossPerSec = Hp / DestructionTime;

		// The Hp setter clears obstaclePresent and the braking flag again at teardown.
		Train.userTrain.SetInstantaneousSpeed(0f);

		Singleton<Landscape>.instance.obstaclePresent = true;
		State = EState.Destruction;
	}

	/// <summary>
	/// MathHelper.IsZero judges when the countdown is over. Writing Hp = 0 runs the setter's
	/// teardown.
	/// </summary>
	void UpdateDestruction(float dTime)
	{
		DestructionTime -= dTime;
		Hp -= _obstacleHPlossPerSec * dTime;

		if (MathHelper.IsZero(DestructionTime) || IsEnemyAbsent )
		{
			Hp = 0f;
			State = EState.Disappearing;
		}
	}

	/// <summary>
	/// The warning shows only when the user train has no driver, the engine power is zero and the
	/// scene is not an Action scene already won.
	/// </summary>
	void ShowDialogAboutDriverInLocomotive ()
	{
		if (Train.userTrain != null && Train.userTrain.Driver != null)
			return;
		
		if( MathHelper.IsNotZero(_loco.Engine.Power) )
		{
			return;
		}

		if( Game.sceneType == ESceneType.Action && Game.State == GameLogic.EGameState.GameWin )
			return;

		string phrase = "Locomotive needs driver to move forward".Localize (ELCategory.GameLogic);
		UIManager.messagePool.AddMessage("Attention".Localize (ELCategory.GameLogic), phrase, "Ok".Localize (ELCategory.GameLogic));
	}

	/// <summary>
	/// Caches the user train, its locomotive and movement, so a user train must exist when the
	/// factory builds an obstacle; the obstacle always starts in CheckCollision.
	/// </summary>
	protected override RailroadObstacle InitWithContext(RailroadObstacleContext context)
	{
		_train = Train.userTrain;
		_loco = Train.userTrain.Locomotive;
		_movement = Train.userTrain.Movement;

		Hp = context.HP;
		BaseHP = context.HP;
		_minHpForExist = context.MinHpForExist;
		_hpToSecondsRatio = context.HpToSeconds;
		ResistantForce = context.ResistantForce;
		Mass = context.Mass;
		State = EState.CheckCollision;

		return this;
	}

	private float _hpToSecondsRatio;
	private float _locoHPlossPerSec;
	private float _obstacleHPlossPerSec;

	float _collisionTime;

	Train _train;
	Carriage _loco;
	TrainMovement _movement;

	public class Factory : BaseFactory<RailroadObstacle, RailroadObstacleView, RailroadObstacleController, RailroadObstacleContext, RailroadObstacleHolder, Factory>
	{
		/// <summary>
		/// Registers the model with RailroadObstacleManager, the same manager the Hp setter removes
		/// it from.
		/// </summary>
		protected override RailroadObstacle InternalCreateModel(RailroadObstacleContext context)
		{
			var obstacle = new RailroadObstacle();
			obstacle.InitWithContextMain(context);
			Singleton<RailroadObstacleManager>.instance.Add(obstacle);
			return obstacle;
		}
	}
}
