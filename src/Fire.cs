/*
 * Models one fire. Update grows Hp toward BaseHp and damages the provider's nearby flammables in
 * proportion to NormalizedHp. While Hp is at least BigFireHpCoeff of BaseHp, Update also asks the
 * provider to spawn a small fire every ReproduceTime seconds. AcceptDamage lowers Hp and feeds
 * experience; once Hp reaches zero or less the fire leaves FireManager and is destroyed. Flammable
 * has to be set before the first Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class Fire : TypedModel<FireContext, Fire>
{
	public Fire()
	{

	}

	public float Hp
	{
		get { return _hp; }
		// IsRemoved limits removal and Destroy to a single call; _hp is stored afterwards either
		// way.
		set { if (value <= 0.0f && !this.IsRemoved) { Singleton<FireManager>.instance.Remove(this); Destroy(); }; _hp = value; }
	}
	private float _currReproduceTime = 0.0f;
	private float _startHp;
	private float _hp;
	private float _baseReproduceTime;
	private IFlammableProvider _flammableObject = null;
	private ExperienceHolder _experienceHolder = null;

	public float BaseHp { get; private set; }
	public float BigFireHpCoeff { get; private set; }
	public float GrowSpeed { get; private set; }
	public float ReproduceTime { get; private set; }
	public float Damage { get; private set; }
	public float FireZoneCoeff { get; private set; }

	public IFlammableProvider Flammable
	{
		// Flammability lengthens reproduction: a base of 10 s with flammability 0.5 gives 15 s.
		set { _flammableObject = value; ReproduceTime = _baseReproduceTime * (1.0f + _flammableObject.Flammability); }
	}

	public float NormalizedHp { get { return Hp / BaseHp; } }

	protected override Fire InitWithContext(FireContext context)
	{
		BaseHp = context.fullHp;
		// A startHp of zero or less removes and destroys the fire during init.
		Hp = _startHp = context.startHp;

		BigFireHpCoeff = context.bigFireHpCoeff;
		GrowSpeed = context.growSpeed;
		ReproduceTime = context.reproduceTime;
		_baseReproduceTime = context.reproduceTime;

		Id = NextId;

		_experienceHolder = new ExperienceHolder(
			SpecialModifiersSkills.Context.fireExperienceCost,
			SpecialModifiersSkills.Context.fireExperiencePerHPCost,
			BaseHp, true
			);

		Damage = context.baseDamage;
		FireZoneCoeff = context.fireZoneCoeff;

		Position = Vector3.zero;
		return this;
	}

	public void SetState(FireType fireType)
	{
		switch (fireType)
		{
			case FireType.NoFire:
				Hp = 0.0f;
				break;
			case FireType.Small:
				Hp = _startHp;
				break;
			case FireType.Big:
				Hp = BaseHp;
				break;
		}
	}

	/// <summary>
	/// Returns the damage left over: Hp 3 hit for 5 gives currHp -2, sets Hp to 0 and returns 2.
	/// Experience is counted for the full 5.
	/// </summary>
	public float AcceptDamage(float dHp, IExperienceReceiver receiver = null)
	{
		var currHp = Hp - dHp;

		_experienceHolder.AddValue(receiver, ESkillKind.Extinguish, dHp);

		if (currHp < 0.0f)
		{
			Hp = 0.0f;
			_experienceHolder.DistributeExperience();

			return (-currHp);
		}

		Hp = currHp;

		return 0.0f;
	}

	public override void Update(float dt)
	{
		Hp = Mathf.Min(Hp + GrowSpeed * dt, BaseHp);
		// With BaseHp 100 and coefficient 0.8 the fire keeps reproducing from Hp 80 up; dropping
		// below 80 resets the timer.
		if (Hp / BaseHp >= BigFireHpCoeff)
		{
			_currReproduceTime += dt;
			if (_currReproduceTime >= ReproduceTime)
			{
				_currReproduceTime = 0.0f;
				_flammableObject.SpawnFire(Position, FireType.Small);
			}
		}
		else
		{
			_currReproduceTime = 0.0f;
		}

		List<IFlammable> objectList = _flammableObject.GetFlammableObjects(Position);
		for (int i = 0; i < objectList.Count; ++i)
		{
			var fr = objectList[i];
			if (fr != null)
			{
				// Damage is per second, scaled by current strength: Damage 10, NormalizedHp 0.5,
				// zone coefficient 2 and dt 0.1 give 1.
				objectList[i].AcceptFireDamage(Damage * this.NormalizedHp * FireZoneCoeff * dt);
			}
		}
	}

	public override void Destroy()
	{
		if (_flammableObject != null)
			_flammableObject.DisposeFire(this);

		ParentId = -1;
		base.Destroy();
	}

	public class Factory
        : BaseFactory<Fire, FireView, FireController, FireContext, FireContextHolder, Fire.Factory>
	{
		public const string DefaultUri = "Database/System/InteractiveObj/Test/DefaultFire";

		public static FireContext defaultContext;


		protected override Fire InternalCreateModel(FireContext context)
		{
			// A set defaultContext replaces every passed-in context.
			return new Fire().InitWithContextMain(defaultContext ?? context);
		}
	}
}
