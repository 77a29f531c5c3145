/*
 * Runs a turret for a tactical point. The turret is built from the context's TurretContext and
 * updated only while the point is operable, which needs a character with the turret skill in the
 * primary slot and one with the survive skill in the secondary slot. Slot events set two readiness
 * flags and the actor ids in a private provider that the turret also holds; when both flags hold,
 * both characters get the turret, and when either slot is left, both lose it. Position and
 * direction reach the turret only when they change beyond a small threshold.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

public class TurretExtensionLogic : TacticalPointBaseLogicExtension
{
	/// <summary>
	/// Compared with squared distance, so the threshold is about 0.003 units of change, the square
	/// root of 1e-5.
	/// </summary>
	private const float Delta = 1e-5f;
	private readonly Turret _turret;
	private readonly TurretActorsProvider _actorsProvider = new TurretActorsProvider();
	private bool _isHardworkerReady;
	private bool _isCannoneerReady;

	public TurretExtensionLogic(TurretExtensionContext context)
	{
		LifetimeManager.SetValue(this, string.Empty);
		_turret = Turret.Factory.Instance.CreateModel(context.TurretContext);
		_turret.TurretActorsProvider = _actorsProvider;
	}

	private class TurretActorsProvider : ITurretActorsProvider
	{
		/// <summary>
		/// Ids start at -1, meaning no actor, and the lookups then return null without asking
		/// CharacterManager.
		/// </summary>
		public int HardworkerId { get; set; }
		public int CannoneerId { get; set; }

		public TurretActorsProvider()
		{
			HardworkerId = -1;
			CannoneerId = -1;
		}

		public Character GetHardWorker()
		{
			int id = HardworkerId;
			return id >= 0 && CharacterManager.instance != null ? CharacterManager.instance.GetById(id) : null;
		}

		public Character GetCannoneer()
		{
			int id = CannoneerId;
			return id >= 0 && CharacterManager.instance != null ? CharacterManager.instance.GetById(id) : null;
		}
	}


	public ITurretActorsProvider ActorsProvider
	{
		get
		{
			return _actorsProvider;
		}
	}

	public Turret Turret
	{
		get
		{
			return _turret;
		}
	}

	public override bool IsOperable
	{
		get
		{
			return _isHardworkerReady && _isCannoneerReady;
		}
		// Writes are ignored; operability comes only from the two readiness flags.
		protected set { }
	}

	public override void UpdateLogic(float dt, TacticalPoint owner)
	{
		if (IsOperable)
		{
			_turret.Update(dt);
		}
	}

	public override void InitLogicWithTacticalPoint(TacticalPoint owner)
	{
		owner.Kind = ETacticalPointKind.Turret;
		owner.Destructible = true;
		_turret.Position = owner.Position;
		_turret.Direction = owner.Direction;
	}

	public override void OnDestroy(TacticalPoint owner)
	{
	}

	public override void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
		// Every attachable entering a turret slot is cast to Character.
		Character character = (Character) attachable;
		if (slot.Kind == ETacticalPointSlotKind.Primary)
		{
			// A character without the skill still fills the slot, but the flag is false and the id
			// -1, so the point stays inoperable.
			_isCannoneerReady = character.TurretSkill.SkillLevel > 0;
			_actorsProvider.CannoneerId = _isCannoneerReady ? character.Id : -1;
		}
		else if (slot.Kind == ETacticalPointSlotKind.Secondary)
		{
			_isHardworkerReady = character.SurviveSkill.SkillLevel > 0;
			_actorsProvider.HardworkerId = _isHardworkerReady ? character.Id : -1;
		}

		// Checked after every entry, so whichever actor arrives second hands the turret to both.
		if (IsOperable)
		{
			Character cannoneer = _actorsProvider.GetCannoneer();
			cannoneer.Turret = _turret;

			Character hardWorker = _actorsProvider.GetHardWorker();
			hardWorker.Turret = _turret;
		}
	}

	public override void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
		// Both actors are looked up before the ids are cleared, so the one leaving still loses its
		// turret below.
		Character cannoneer = _actorsProvider.GetCannoneer();
		Character hardWorker = _actorsProvider.GetHardWorker();

		if (slot.Kind == ETacticalPointSlotKind.Primary)
		{
			_isCannoneerReady = false;
			_actorsProvider.CannoneerId = -1;
		}
		else if (slot.Kind == ETacticalPointSlotKind.Secondary)
		{
			_isHardworkerReady = false;
			_actorsProvider.HardworkerId = -1;
		}

		if (!IsOperable)
		{
			if (cannoneer != null)
			{
				cannoneer.Turret = null;
			}

			if (hardWorker != null)
			{
				hardWorker.Turret = null;
			}
		}
	}

	public override void OnPositionChange(Vector3 position, TacticalPoint owner)
	{
		// Small changes under the threshold are dropped, so the turret is not reassigned by a
		// redundant call.
		if ((_turret.Position - position).sqrMagnitude > Delta)
		{
			_turret.Position = position;
		}
	}

	public override void OnDirectionChange(Vector3 direction, TacticalPoint owner)
	{
		if ((_turret.Direction - direction).sqrMagnitude > Delta)
		{
			_turret.Direction = direction;
		}
	}
}
