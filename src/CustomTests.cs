/*
 * Unit tests for several standalone pieces of game logic. They cover whether a carriage cell
 * admits a character as different entities occupy it, and rotation of points around the vertical
 * axis by a direction vector. They also check the mapping from upgrade flags to the upgrade
 * description table, and how a multi-item trade entity merges its members' discount flags. A last
 * method times two ways of taking a base-2 logarithm. Each test builds its own objects through
 * TestHelper or plain constructors, so none relies on state left by another.
 */
using System.Diagnostics;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class CustomTests : BaseTest
{
	/// <summary>
	/// Setup and teardown are overridden with empty bodies, so this fixture does no per-test
	/// preparation or cleanup.
	/// </summary>
	[SetUp]
	public override void SetupTest()
	{
		
	}

	[TearDown]
	public override void FinalizeTest()
	{
		
	}


    [Test]
    public void CanStayInCellTest()
    {
		Character character =TestHelper.CreateAllyCharacter("Vasiliy", 30, 15, 15, 10);
		Carriage carriage = TestHelper.CreateCarriage("carriage", 500, 7, 3, false, false);

		Cell cell = carriage.Grid[2, 1];
		// Entering registers the character with the carriage; the ParentId check below relies on
		// that, with -1 meaning no parent.
		carriage.EnterCharacter(character, cell);

		Assert.IsTrue(character.ParentId != -1);
		Assert.IsTrue(cell.CharacterCanStay(character));

		// A fire in the cell blocks the character, while the FixPoint below does not; each is
		// released again so the next check starts from the same cell.
		Fire fire = TestHelper.CreateFire(100);
		cell.Occupy(fire);
		Assert.IsTrue(!cell.CharacterCanStay(character));
		cell.Release(fire);

		FixPoint dummyEntity = TestHelper.CreateDummyFixPoint();
        cell.Occupy(dummyEntity);
	    Assert.IsTrue(cell.CharacterCanStay(character));
	    cell.Release(dummyEntity);

	    Assert.IsTrue(cell.CharacterCanStay(character));

	    // A second character in the cell blocks the first one.
	    Character character2 = TestHelper.CreateAllyCharacter("Amigo", 30, 15, 15, 10);
	    cell.Occupy(character2);
        Assert.IsTrue(!cell.CharacterCanStay(character));
    }

    [Test]
    public void RotatePointTest()
    {
	    // With direction (1,0,0) every point must come back unchanged.
	    Vector3 direction = new Vector3(1, 0, 0);

	    Vector3 point = new Vector3(0, 0, 2);
	    Vector3 point2 = new Vector3(-1, 0, -1);
	    Vector3 point3 = new Vector3(+1, 0, -1);

	    Vector3 newPoint = MathHelper.RotatePointAroundY(point, direction);
	    Vector3 newPoint2 = MathHelper.RotatePointAroundY(point2, direction);
	    Vector3 newPoint3 = MathHelper.RotatePointAroundY(point3, direction);

	    Assert.IsTrue(newPoint == point);
	    Assert.IsTrue(newPoint2 == point2);
	    Assert.IsTrue(newPoint3 == point3);

        // For direction (dx, dz) the expected values fit x' = x*dx - z*dz and z' = x*dz + z*dx.
        // For example, (-1,0,-1) gives (-0.66+0.75, -0.75-0.66) = (0.09, -1.41). The 0.01 bound
        // absorbs the rounding in these literals and the slightly non-unit direction (0.66² +
        // 0.75² = 0.9981).
        direction = new Vector3(0.66f, 0, 0.75f);
	    newPoint = MathHelper.RotatePointAroundY(point, direction);
	    newPoint2 = MathHelper.RotatePointAroundY(point2, direction);
	    newPoint3 = MathHelper.RotatePointAroundY(point3, direction);

	    float dist = Vector3.Distance(newPoint, new Vector3(-1.5f, 0, 1.32f));
	    float dist2 = Vector3.Distance(newPoint2, new Vector3(0.089f, 0, -1.41f));
	    float dist3 = Vector3.Distance(newPoint3, new Vector3(1.41f, 0, 0.089f));

	    Assert.IsTrue(dist < 0.01f);
	    Assert.IsTrue(dist2 < 0.01f);
	    Assert.IsTrue(dist3 < 0.01f);
    }


	[Test]
	public void BitIndexTest()
	{
		Check(ECarriageUpgrade.Armor);
		Check(ECarriageUpgrade.Cargo);
		Check(ECarriageUpgrade.Hospital);
		Check(ECarriageUpgrade.EngineBooster);
	}

	/// <summary>
	/// Converts the flag to its bit position and expects the description fetched by flag to carry
	/// the same name as the entry stored at that position in upgradeDescriptions.
	/// </summary>
	private void Check(ECarriageUpgrade val)
	{
		int index = MathHelper.BitIndexOf((int) val);

		var upgradeDescription1 = SpecialModifiersCarriage.Context.GetUpgradeInfo(val);
		var upgradeDescription2 = SpecialModifiersCarriage.Context.upgradeDescriptions[index];
		Assert.IsTrue(upgradeDescription1.name == upgradeDescription2.name);
	}

	/// <summary>
	/// The merged mask must hold a flag when any member has it. A None member does not clear flags,
	/// and a flag no member has (TraderSkill in the last case) stays clear.
	/// </summary>
	[Test]
	public void DiscountMaskTest()
	{
		EDiscountMask mask = EDiscountMask.TraderSkill | EDiscountMask.Amortization;

		var tradeable = new DummyTradeable(mask);
		var tradeable2 = new DummyTradeable(EDiscountMask.None);
		MultiTradeableEntity multiTradeable = new MultiTradeableEntity(tradeable);
		multiTradeable.Add(tradeable2);

		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.TraderSkill) != 0));
		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.Amortization) != 0));

		tradeable = new DummyTradeable(EDiscountMask.TraderSkill);
		tradeable2 = new DummyTradeable(EDiscountMask.Amortization);
		multiTradeable = new MultiTradeableEntity(tradeable);
		multiTradeable.Add(tradeable2);

		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.TraderSkill) != 0));
		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.Amortization) != 0));


		tradeable = new DummyTradeable(EDiscountMask.Attitude);
		tradeable2 = new DummyTradeable(EDiscountMask.None);
		var tradeable3 = new DummyTradeable(EDiscountMask.Amortization);
		multiTradeable = new MultiTradeableEntity(tradeable);
		multiTradeable.Add(tradeable2);
		multiTradeable.Add(tradeable3);

		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.TraderSkill) == 0));
		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.Amortization) != 0));
		Assert.IsTrue(((multiTradeable.DiscountMask & EDiscountMask.Attitude) != 0));
	}

	/// <summary>
	/// Minimal ITradeable carrying only a discount mask; Name, Icon and BasePrice keep their
	/// defaults and the price modifier is fixed at 1.
	/// </summary>
	private class DummyTradeable : ITradeable
	{
		private readonly EDiscountMask _mask;

		public DummyTradeable(EDiscountMask mask)
		{
			_mask = mask;
		}

		public string Name { get; private set; }
		public Sprite Icon { get; private set; }
		public float BasePrice { get; private set; }

		public float BasePriceModifier
		{
			get { return 1.0f; }
		}

		public EDiscountMask DiscountMask
		{
			get { return _mask; }
		}
	}

	/// <summary>
	/// Times Mathf.Log against a shift-counting loop over 100,000,000 powers of two and logs both
	/// durations; each of the three int arrays takes about 400 MB.
	/// </summary>
	public void MathLogTest()
	{
		int len = 100000000;
		int[] intArr = new int[len];

		int[] res = new int[len];
		int[] res2 = new int[len];

		string txt = string.Empty;

		for (int i = 0; i < len; i++)
		{
			// Random.Range with int arguments excludes the upper bound, so values run from 2^0 to
			// 2^14.
			intArr[i] = (int) Mathf.Pow(2, Random.Range(0, 15));
		}

		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();

		for (int i = 0; i < intArr.Length; i++)
		{
			res[i] = (int) Mathf.Log(intArr[i], 2);
		}

		stopwatch.Stop();
		txt += "LOG: " + stopwatch.ElapsedMilliseconds;

		stopwatch = new Stopwatch();
		stopwatch.Start();

		// The loop counts shifts until the value reaches zero, which is one more than the
		// exponent: 8 gives 4 where Log gives 3.
		for (int i = 0; i < intArr.Length; i++)
		{
			int count = 0;
			int val = intArr[i];
			while (val > 0)
			{
				val = val >> 1;
				count++;
			}

			res2[i] = count;
		}

		stopwatch.Stop();
		txt += " Cycle: " + stopwatch.ElapsedMilliseconds;

		UnityEngine.Debug.Log(txt);
	}
}
