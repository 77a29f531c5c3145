/*
 * Sets targets for the turret passed to Init: clicking ground aims at the hit point, while
 * clicking a person, transport or tactical point targets its model. Targets are set only while the
 * turret model is EnabledInternal, and each of these clicks deselects afterwards.
 */
using UnityEngine;

public class TurretClickVisitor : BaseClickVisitor
{
	public TurretClickVisitor()
	{
	}

	public void Init(TurretController turret)
	{
		Turret = turret;
	}

	public override void Visit(Ground ground)
	{
		if (Turret != null && Turret.Model.EnabledInternal)
		{
			Turret.Model.SetTarget(null, ground.HitPoint, false);
		}
		Deselect();
	}

	public override void Visit(PersonController person)
	{
		if (Turret != null && Turret.Model.EnabledInternal)
		{
			Turret.Model.SetTarget(person.Model, Vector3.zero, true);
		}
		Deselect();
	}

	public override void Visit(TransportController transport)
	{
		if (Turret != null && Turret.Model.EnabledInternal)
		{
			Turret.Model.SetTarget(transport.Model, Vector3.zero, true);
		}
		Deselect();
	}

	public override void Visit(TurretController turret)
	{
		// Clicking the selected turret again deselects it; a different turret is passed to the
		// base visitor.
		if (turret == Turret)
		{
			Deselect();
		}
		else
		{
			base.Visit(turret);
		}
	}

	public override void Visit(TacticalPointController tacticalPoint)
	{
		if (Turret != null && Turret.Model.EnabledInternal)
		{
			Turret.Model.SetTarget(tacticalPoint.Model, Vector3.zero, true);
		}
		Deselect();
	}

	public override void Reset(bool onlyDead = false)
	{
		Deselect();
		base.Reset(onlyDead);
	}

	private void Deselect()
	{
		if (Turret != null)
		{
			Turret.Selected = false;
			Turret = null;
		}
		// Runs even when no turret is held, so the default click visitor is restored in every
		// case.
		ClickVisitorHolder.SetDefault();
	}
}
