/*
 * NUnit tests for TacticalPoint. Each test builds a point through
 * TestHelper.CreateDefaultTacticalPoint, or through the factory from a context, then changes its
 * kind, damage, angle, position, direction or parent direction and checks the result. Most tests
 * end in CheckCorrectCreation, which compares the point, its wall and each slot against the
 * context it was built from. It can also check against an optional array of expected position,
 * direction and parent direction. As the calls below use it, the helper's fifth argument is the
 * structure damage factor, the seventh the angle and the eighth the slot positions.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TacticalPointBasicTest : BaseTest
{
	/// <summary>
	/// Absolute tolerance for values that come out of a rotation, used instead of
	/// Mathf.Approximately.
	/// </summary>
	private const float Delta = 0.0001f;

	[Test]
	public void CreationByFactoryTest()
	{
		TacticalPointContext context1;

		// The point is built once through the helper and once through the factory, with the death
		// state also enabled, so both construction paths meet the same checks.
		TacticalPoint point1 = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, 0f, null, ESide.Enemy );
		CheckCorrectCreation( point1, context1 );

		TacticalPointContext context2 = TestHelper.GetDefaultTacticalPointContext( 100f, 50f, 0.5f, 0f, 1f, 1f, 0f, null, ESide.Enemy );
		context2.deathStateEnabled = true;
		var point2 = TacticalPoint.Factory.Instance.CreateModel( context2 );
		CheckCorrectCreation( point2, context2 );
	}

	/// <summary>
	/// The shared check. A null or empty positionDirectionParent means the point must stand at the
	/// average of its context slot positions, with the context angle. Otherwise element 0 is the
	/// expected position and element 1 the expected direction. When element 2 is present, element 1
	/// is first rotated by the angle of parent direction 2 against DefaultDirection. checkCommons
	/// adds checks that hold only for a freshly built point without an extension.
	/// </summary>
	public static void CheckCorrectCreation( TacticalPoint point, TacticalPointContext context, bool checkCommons = true,
	                                         Vector3[] positionDirectionParent = null, WaypointNode parentNode = null )
	{
		Assert.AreEqual( point.Side, context.side );
		Assert.IsTrue( point.IsActive );

		if ( checkCommons )
		{
			Assert.AreEqual( point.Kind, ETacticalPointKind.None );
			// Without a parent node the point must report -1.
			Assert.AreEqual( point.ParentNodeId, ( parentNode != null ) ? parentNode.Id : -1 );
			Assert.AreEqual( point.Destructible, context.destructible );

			Assert.IsNull( point.LogicExtension );
			Assert.IsNull( context.ExtensionContext );
		}

		// KindIndex is expected to be the base-2 logarithm of the Kind value, truncated to int; a
		// Kind value of 8 would give 3.
		Assert.AreEqual(point.KindIndex, (int)Mathf.Log( (int)point.Kind, 2f ) );

		// The direction is measured against forward, so its corrected angle must equal Angle.
		CheckRotation( point, point.Angle, Vector3.forward );
		Assert.IsTrue( Mathf.Approximately( point.Hp, context.hp ) );
		CheckWall( point.Wall, context, point );
		Assert.AreEqual( point.Enabled, context.enabled );
		Assert.AreEqual( point.DeathStateEnabled, context.deathStateEnabled );
		Assert.AreEqual( point.Fixable, context.fixable );
		Assert.AreEqual( point.SlotsCount, context.slots.Length );

		if ( positionDirectionParent == null || positionDirectionParent.Length <= 0 )
		{
			// The position must be the centroid of the context slot positions; for slots (1,2,1)
			// and (-1,2,-1) that is (0,2,0).
			Vector3 avg = Vector3.zero;
			for ( int i = 0, n = point.SlotsCount; i < n; i++ )
				avg += context.slots[i].position;

			avg /= context.slots.Length;
			Assert.IsTrue( Mathf.Approximately( ( point.Position - avg ).magnitude, 0f ) );

			// With no rotation each slot sits at its context position offset by that centroid, so
			// slot 0 above is expected at (1,4,1).
			if ( Mathf.Approximately( context.angle, 0f ) )
			{
				for ( int i = 0, n = point.SlotsCount; i < n; i++ )
				{
					TacticalPointSlot slot = point.GetSlot( i );
					Vector3 position = context.slots[i].position + avg;
					Assert.IsTrue( ( ( slot.Position - position ).magnitude < Delta ) );
				}
			}

			Assert.IsTrue( Mathf.Approximately( point.Angle, context.angle ) );
		}
		else
		{
			if ( positionDirectionParent.Length > 0 )
			{
				Vector3 parentPosition = positionDirectionParent[0];
				Assert.IsTrue( Mathf.Approximately( ( point.Position - parentPosition ).magnitude, 0f ) );
			}

			if ( positionDirectionParent.Length > 2 )
			{
				var checkDirection = positionDirectionParent[1];
				Vector3 parentDirection = positionDirectionParent[2];
				// The expected direction is the original one turned by the angle between the new
				// parent direction and DefaultDirection.
				float angle = TacticalPoint.CorrectedAngle( parentDirection, TacticalPoint.DefaultDirection, 0f );
				TacticalPoint.Rotate3DPointIn2D( ref checkDirection, angle );
				Assert.IsTrue( ( ( point.Direction - checkDirection ).magnitude < Delta ) );
			}
			else if ( positionDirectionParent.Length > 1 )
			{
				Vector3 parentDirection = positionDirectionParent[1];
				Assert.IsTrue( Mathf.Approximately( ( point.Direction - parentDirection ).magnitude, 0f ) );
			}
		}

		// Each slot is rebuilt from its stored relation to the point. The horizontal part of
		// InitialDirection is rotated by the point's current Angle with its height kept, then
		// scaled by MagnitudeToParent and added to the point's position.
		for ( int i = 0, n = point.SlotsCount; i < n; i++ )
		{
			TacticalPointSlot slot = point.GetSlot( i );
			Assert.AreEqual( slot.Kind, context.slots[i].kind );
			Assert.AreEqual( slot.Id, point.ParentNodeId );

			Vector3 slotPosInitialDirection = slot.InitialDirection;
			Vector3 correctedDirection = slotPosInitialDirection;
			correctedDirection.y = 0;
			TacticalPoint.Rotate3DPointIn2D( ref correctedDirection, point.Angle );
			correctedDirection.y = slotPosInitialDirection.y;

			var checkedPosition = ( correctedDirection * slot.MagnitudeToParent ) + point.Position;
			Assert.IsTrue( ( slot.Position - checkedPosition ).magnitude < Delta );

			// The stored relation must match the initial geometry. InitialDirection is the unit
			// vector from the point's initial position to the slot's, MagnitudeToParent is that
			// distance, and AngleToParent is the flattened direction's angle against forward.
			Vector3 checkInitDirection = slot.InitialPosition - point.InitialPosition;
			float checkMagnitude = checkInitDirection.magnitude;
			checkInitDirection.Normalize();

			Assert.IsTrue( Mathf.Approximately( ( checkInitDirection - slot.InitialDirection ).magnitude, 0f ) );

			Vector3 checkInitDirection2D = checkInitDirection;
			checkInitDirection2D.y = 0f;

			Assert.IsTrue( Mathf.Approximately( slot.AngleToParent, TacticalPoint.CorrectedAngle( checkInitDirection2D.normalized, Vector3.forward, 0f ) ) );
			Assert.IsTrue( Mathf.Approximately( slot.MagnitudeToParent, checkMagnitude ) );
		}
	}

	[Test]
	public void KindIndexTest()
	{
		TacticalPointContext context1;
		TacticalPoint point = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, 0f, null, ESide.Enemy );
		CheckCorrectCreation( point, context1 );
		// A fresh point of kind None has index 0, and each later kind takes the next index, up to
		// 5 for ShootingPoint.
		Assert.AreEqual( point.KindIndex, 0 );
		point.Kind = ETacticalPointKind.Shelter;
		Assert.AreEqual( point.KindIndex, 1 );
		point.Kind = ETacticalPointKind.Turret;
		Assert.AreEqual( point.KindIndex, 2 );
		point.Kind = ETacticalPointKind.Hospital;
		Assert.AreEqual( point.KindIndex, 3 );
		point.Kind = ETacticalPointKind.Shed;
		Assert.AreEqual( point.KindIndex, 4 );
		point.Kind = ETacticalPointKind.ShootingPoint;
		Assert.AreEqual( point.KindIndex, 5 );
	}

	private static void CheckWall( Wall wall, TacticalPointContext context, TacticalPoint point )
	{
		// Wall armour is thickness times density.
		Assert.IsTrue( Mathf.Approximately( wall.Armor, context.wallThickness * context.wallDensity ) );
		Assert.IsTrue( Mathf.Approximately( wall.Evasion, context.wallEvasion ) );
		Assert.IsTrue( Mathf.Approximately( wall.StructureDamageCoeff, context.structureDamageCoeff ) );
		// The wall must refer back to its tactical point as its structure.
		Assert.AreEqual( wall.Structure, point );
	}

	[Test]
	public void DamageTest()
	{
		// Twelve cases: each combination of destructible or not, structure damage factor 0, 0.5 or
		// 1, and critical or not. Each case applies 0, 50 and then 1000 damage to the same point
		// of 100 HP.
		CheckTacticalPointDamage( 100f, true, 0f, false, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, true, 0.5f, false, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, true, 1f, false, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, true, 0f, true, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, true, 0.5f, true, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, true, 1f, true, 0f, 50f, 1000f );

		CheckTacticalPointDamage( 100f, false, 0f, false, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, false, 0.5f, false, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, false, 1f, false, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, false, 0f, true, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, false, 0.5f, true, 0f, 50f, 1000f );
		CheckTacticalPointDamage( 100f, false, 1f, true, 0f, 50f, 1000f );
	}

	private static void CheckTacticalPointDamage( float hp, bool isDesturctible, float sturctureDamageFactor, bool isCritical,
	                                              float damage1, float damage2, float damage3 )
	{
		TacticalPointContext context1;
		TacticalPoint tacticalPoint = TestHelper.CreateDefaultTacticalPoint( out context1, hp, 50f, 0.5f, 0f, sturctureDamageFactor, 1f, 0f, null, ESide.Enemy );
		tacticalPoint.Destructible = isDesturctible;

		CheckDamage( tacticalPoint, damage1, isCritical );
		CheckDamage( tacticalPoint, damage2, isCritical );
		CheckDamage( tacticalPoint, damage3, isCritical );
	}

	/// <summary>
	/// Damage goes through the wall as IDamageable. A destructible point must lose damage times
	/// StructureDamageCoeff, clamped at 0: with 100 HP and factor 0.5, 50 damage leaves 75, and
	/// 1000 damage then leaves 0, not -425. IsCriticalDamage must be set only for a critical hit on
	/// a destructible point.
	/// </summary>
	private static void CheckDamage( TacticalPoint tacticalPoint, float damage, bool isCritical )
	{
		IDamageable target = tacticalPoint.Wall;
		float oldHp = tacticalPoint.Hp;
		target.AcceptDamage( damage, isCritical, new Vector3(), null );

		var diff = oldHp - damage * tacticalPoint.Wall.StructureDamageCoeff;
		float newHp = diff < 0 ? 0 : diff;
		bool isDestructible = tacticalPoint.Destructible;

		Assert.IsTrue( Mathf.Approximately( isDestructible ? newHp : tacticalPoint.Hp, tacticalPoint.Hp ) );
		Assert.AreEqual( tacticalPoint.IsCriticalDamage, ( isDestructible && isCritical ) );
	}

	[Test]
	public void RotationTest()
	{
		// Two slot layouts mirrored in x, the second rotated the opposite way.
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) } );
		RotationCycle( -1f, new Vector3[] { new Vector3( -1f, 2f, 1f ), new Vector3( 1f, 2f, -1f ) } );
	}

	/// <summary>
	/// Builds 13 points at 0, 30, up to 360 degrees, negated when sign is -1. If positionDirection
	/// carries a direction, the point is built unrotated and turned by setting Direction. That
	/// element of the caller's array is overwritten with the rotated forward vector, so
	/// CheckCorrectCreation expects it. Element 0 moves the point to that position.
	/// </summary>
	private static void RotationCycle( float sign = 1f, Vector3[] slotsPositions = null, Vector3[] positionDirection = null )
	{
		for ( int i = 0; i < 13; i++ )
		{
			float angle = 30f * i * sign;
			Vector3 checkDirection = Vector3.forward;
			bool useAngle = true;

			if ( positionDirection != null && positionDirection.Length > 1 )
			{
				useAngle = false;
				TacticalPoint.Rotate3DPointIn2D( ref checkDirection, angle );
				positionDirection[1] = checkDirection;
			}

			TacticalPointContext context1;
			var point = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, useAngle ? angle : 0f, slotsPositions, ESide.Enemy );

			if ( positionDirection != null )
			{
				if ( positionDirection.Length > 0 )
					point.Position = positionDirection[0];

				if ( positionDirection.Length > 1 )
					point.Direction = positionDirection[1];
			}

			CheckCorrectCreation( point, context1, true, positionDirection );
		}
	}

	/// <summary>
	/// Checks the direction against the given previous direction and against forward, then checks
	/// that each slot's flattened offset keeps its AngleToParent relative to that direction. Only
	/// the magnitudes of the slot angles are compared, within 0.011, so the sign of a slot's angle
	/// is not checked.
	/// </summary>
	private static void CheckRotation( TacticalPoint point, float angle, Vector3 previousDirection )
	{
		var checkDirection = point.Direction;
		Assert.IsTrue( Mathf.Approximately( TacticalPoint.CorrectedAngle( checkDirection, previousDirection, angle ), angle ) );
		Assert.IsTrue( Mathf.Approximately( TacticalPoint.CorrectedAngle( checkDirection, Vector3.forward, angle ), point.Angle ) );

		for ( int i = 0, n = point.SlotsCount; i < n; i++ )
		{
			TacticalPointSlot slot = point.GetSlot( i );
			var dir = ( slot.Position - point.Position );
			dir.y = 0;

			var slotAngle = TacticalPoint.CorrectedAngle( dir.normalized, checkDirection, slot.AngleToParent );

			var diff = Mathf.Abs( slotAngle ) - Mathf.Abs( slot.AngleToParent );
			Assert.IsTrue( diff < 0.011f && diff > -0.011f );
		}
	}

	[Test]
	public void ChangePositionTest()
	{
		// Moves rotated points to positions on either side of the origin, some far along one axis,
		// and checks that the slots follow.
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 10f, 2f, 15f ) } );
		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 10f, 2f, 15f ) } );

		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -0.5f, 2f, -5f ) } );
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -0.5f, 2f, -5f ) } );

		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -3f, 2f, 27f ) } );
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -3f, 2f, 33f ) } );

		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 0.3f, 2f, -27f ) } );
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 43f, 2f, -0.5f ) } );
	}

	private static void CheckChangeDirection( Vector3[] positionDirection, Vector3[] slotsPositions, float angleToRotate )
	{
		TacticalPointContext context1;
		TacticalPoint point = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, angleToRotate, slotsPositions, ESide.Enemy );
		CheckCorrectCreation( point, context1 );
	}

	[Test]
	public void ChangeDirectionTest()
	{
		// The same positions as ChangePositionTest, but the forward entry makes RotationCycle turn
		// each point through Direction rather than through the construction angle.
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 10f, 2f, 15f ), Vector3.forward } );
		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 10f, 2f, 15f ), Vector3.forward } );

		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -0.5f, 2f, -5f ), Vector3.forward } );
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -0.5f, 2f, -5f ), Vector3.forward } );

		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -3f, 2f, 27f ), Vector3.forward } );
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( -3f, 2f, 33f ), Vector3.forward } );

		RotationCycle( -1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 0.3f, 2f, -27f ), Vector3.forward } );
		RotationCycle( 1f, new Vector3[] { new Vector3( 1f, 2f, 1f ), new Vector3( -1f, 2f, -1f ) }, new Vector3[] { new Vector3( 43f, 2f, -0.5f ), Vector3.forward } );
	}

	[Test]
	public void AdjustToParentTest()
	{
		// A fixed seed gives the same random positions on every run.
		Random.seed = 56758767;

		// Nine starting angles from 0 to 360 in 45-degree steps, each at a random position within
		// 10 units on every axis.
		for ( int i = 0; i < 9; i++ )
		{
			var angle = 45f * i;
			var position = new Vector3( Random.Range( -10f, 10f ), Random.Range( -10f, 10f ), Random.Range( -10f, 10f ) );
			AdjustmentToParentCycle( angle, position );
		}
	}

	/// <summary>
	/// For each of 13 parent directions from 0 to 360 degrees, a fresh point is built at angle,
	/// moved, then adjusted to the parent. The position must stay put and the direction must be
	/// forward-at-angle turned by the parent's angle, which CheckCorrectCreation works out from the
	/// three-element array.
	/// </summary>
	private static void AdjustmentToParentCycle( float angle, Vector3 position )
	{
		for ( int i = 0; i < 13; i++ )
		{
			TacticalPointContext context1;
			var point = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, angle, null, ESide.Enemy );
			point.Position = position;

			float newAngle = 30f * i;
			Vector3 newDirection = Vector3.forward;
			TacticalPoint.Rotate3DPointIn2D( ref newDirection, newAngle );

			point.AdjustToParentDirection( newDirection );
			Vector3 checkDirection = Vector3.forward;
			TacticalPoint.Rotate3DPointIn2D( ref checkDirection, angle );

			Vector3[] positionDirectionParent = new Vector3[3] { position, checkDirection, newDirection };

			CheckCorrectCreation( point, context1, true, positionDirectionParent );
		}
	}

	private static void CheckAdjustmentToParent( float angle, Vector3[] positionDirectionParent )
	{
		TacticalPointContext context1;
		var point = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, 0f, null, ESide.Enemy );
		point.Position = positionDirectionParent[0];
		point.Direction = positionDirectionParent[1];

		point.AdjustToParentDirection( positionDirectionParent[2] );

		CheckCorrectCreation( point, context1, true, positionDirectionParent );
	}

	[Test]
	public void IsPointActiveTest()
	{
		TacticalPointContext context1;
		var point = TestHelper.CreateDefaultTacticalPoint( out context1, 100f, 50f, 0.5f, 0f, 1f, 1f, 0f, null, ESide.Enemy );
		CheckCorrectCreation( point, context1 );

		// IsActive follows Enabled.
		point.Enabled = false;
		Assert.IsNotTrue( point.IsActive );
		point.Enabled = true;
		Assert.IsTrue( point.IsActive );

		// Damage just above HP must deactivate the point, and a negative amount afterwards is
		// expected to activate it again.
		point.AcceptDamage( point.Hp + 0.1f, false, new Vector3(), null );
		Assert.IsNotTrue( point.IsActive );
		point.AcceptDamage( -1f, false, new Vector3(), null );
		Assert.IsTrue( point.IsActive );
	}
}
