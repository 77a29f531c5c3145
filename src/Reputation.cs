/*
 * Holds a player's standing with four factions plus a hero value, shown as percentages through
 * MultiplierUI. It finds the dominant faction, maps single values to attitude bands, and compares
 * two reputations as five-component vectors whose lengths and angle give a score. ChangeAttitude
 * nudges values along another reputation and clamps them to [-1, 1]. DecrementByTime decays
 * positive faction values day by day through a configured curve.
 */
using System;
using UnityEngine;

/// <summary> Reputation of player to the different fractions of the game </summary>

[System.Serializable]
public class Reputation
{
	public float natives;
	public float bandit;
	public float union;
	public float confederate;
	public float hero;

	/// <summary>
	/// Scales stored values for display: 0.35 shows as 35.
	/// </summary>
	public const float MultiplierUI = 100f;

	public Reputation() {}

	public Reputation(float n, float b, float u, float c, float h = 0)
	{
		natives = n;
		bandit = b;
		union = u;
		confederate = c;
		hero = h;
	}

	public Reputation(Reputation old) : this()
	{
		natives = old.natives;
		bandit = old.bandit;
		union = old.union;
		confederate = old.confederate;
		hero = old.hero;
	}

	/// <summary>
	/// Civilian when all four faction values are zero per IsFloatNull (hero is ignored). Otherwise
	/// the largest wins, ties going in the order Natives, Bandit, Union, Confederate; bandit 0.5
	/// and union 0.5 give Bandit.
	/// </summary>
	public EFraction DominantFraction
	{
		get
		{
			if (MathHelper.IsFloatNull(natives)
				&& MathHelper.IsFloatNull(bandit)
				&& MathHelper.IsFloatNull(union)
				&& MathHelper.IsFloatNull(confederate))
			{
				return EFraction.Civilian;
			}

			float max = natives;
			max = Mathf.Max(max, bandit);
			max = Mathf.Max(max, union);
			max = Mathf.Max(max, confederate);

			if (MathHelper.AreFloatsEqual(max, natives))
				return EFraction.Natives;
			if (MathHelper.AreFloatsEqual(max, bandit))
				return EFraction.Bandit;
			if (MathHelper.AreFloatsEqual(max, union))
				return EFraction.Union;
			return EFraction.Confederate;
		}
	}

	/// <summary>
	/// A unit reputation along the given faction; any other value gives all zeros.
	/// </summary>
	public static Reputation FractionBased(EFraction fraction)
	{
		switch( fraction )
		{
		case EFraction.Natives:			return new Reputation(1, 0, 0, 0, 0);
		case EFraction.Bandit:			return new Reputation(0, 1, 0, 0, 0);
		case EFraction.Union:			return new Reputation(0, 0, 1, 0, 0);
		case EFraction.Confederate:		return new Reputation(0, 0, 0, 1, 0);
		default:						return new Reputation(0, 0, 0, 0, 0);
		}
	}

	/// <summary>
	/// x to t map to natives, bandit, union, confederate, hero; the setter writes all five fields.
	/// </summary>
	public Vector5 vector
	{
		get
		{
			return new Vector5(natives, bandit, union, confederate, hero);
		}

		set
		{
			natives 	= value.x;
			bandit 		= value.y;
			union 		= value.z;
			confederate = value.w;
			hero 		= value.t;
		}
	}

	/// <summary>
	/// Any other fraction keeps 0, which falls in the Normal band.
	/// </summary>
	public EAttitude Attitude(EFraction fraction)
	{
		float value = 0;
		switch( fraction )
		{
		case EFraction.Natives:		value = natives;		break;
		case EFraction.Bandit:		value = bandit;			break;
		case EFraction.Union:		value = union;			break;
		case EFraction.Confederate:	value = confederate;	break;
		}

		return Attitude(value);
	}

	/// <summary>
	/// Bands: up to -0.6 VeryBad, up to -0.2 Bad, above 0.2 up to 0.6 Good, above 0.6 VeryGood, the
	/// rest Normal. So -0.2 is Bad and 0.2 is Normal.
	/// </summary>
	public static EAttitude Attitude(float value)
	{
		if (value <= -0.6f)
		{
			return EAttitude.VeryBad;
		}
		else
		if (value <= -0.2f)
		{
			return EAttitude.Bad;
		}
		else if (value > 0.2f && value <= 0.6f)
		{
			return EAttitude.Good;
		}
		else if( value > 0.6f)
		{
			return EAttitude.VeryGood;
		}
		return EAttitude.Normal;
	}

	/// <summary>
	/// Lengths are capped at 1; if either is below 0.01, the score is 1 minus the other's capped
	/// length. Otherwise it is 1 - |am - bm*cos|, clamped. For a = (1,0,0,0,0) and b =
	/// (0.5,0,0,0,0), cos is 1 and the score is 0.5, Good. With b = (-0.5,0,0,0,0), cos is -1 and
	/// the score is -0.5, Bad.
	/// </summary>
	public float AttitudeValue(Reputation other)
	{
		Vector5 a = vector;
		Vector5 b = other.vector;
		float am = Mathf.Clamp(a.magnitude, 0, 1);
		float bm = Mathf.Clamp(b.magnitude, 0, 1);
		
		if (am < 0.01f)
		{
			return 1f - bm;
		}
		if (bm < 0.01f)
		{
			return 1f - am;
		}
		
		// Divides the dot product by the uncapped magnitudes, so the value is a true cosine.
		float angleCos = (a.x*b.x + a.y*b.y + a.z*b.z + a.w*b.w + a.t*b.t) / (a.magnitude*b.magnitude);
		float val = 1f - Mathf.Abs(am - bm*angleCos);
		return Mathf.Clamp(val, -1f, 1f);
	}

	public EAttitude Attitude(Reputation other)
	{
		return Attitude(AttitudeValue(other));
	}

	/// <summary>
	/// Natives 0.9 plus delta 0.5 times 0.4 gives 1.1, clamped to 1.
	/// </summary>
	public void ChangeAttitude(Reputation other, float delta)
	{
		Vector5 dv = other.vector;

		vector = vector + dv*delta;
		natives = Mathf.Clamp(natives, -1f, 1f);
		bandit = Mathf.Clamp(bandit, -1f, 1f);
		union = Mathf.Clamp(union, -1f, 1f);
		confederate = Mathf.Clamp(confederate, -1f, 1f);
		hero = Mathf.Clamp(hero, -1f, 1f);
	}

	/// <summary>
	/// A five-component vector whose magnitude is computed on first read and then cached.
	/// </summary>
	public class Vector5
	{
		public Vector5(float _x, float _y, float _z, float _w, float _t)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
			t = _t;
			_dirty = true;
		}
		public float x;
		public float y;
		public float z;
		public float w;
		public float t;
		private bool _dirty;
		private float _magnitude;

		public float magnitude { get {
				if (_dirty)
				{
					_magnitude = Mathf.Sqrt(x*x + y*y + z*z + w*w + t*t);
					_dirty = false;
				}
				return _magnitude;
			} }
		public Vector5 normalized { get { return new Vector5(x/magnitude, y/magnitude, z/magnitude, w/magnitude, t/magnitude); } }

		public static Vector5 operator -(Vector5 a)
		{ return new Vector5(-a.x, -a.y, -a.z, -a.w, -a.t); }

		public static Vector5 operator +(Vector5 a, Vector5 b)
		{ return new Vector5(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w, a.t + b.t); }

		public static Vector5 operator -(Vector5 a, Vector5 b)
		{ return a + (-b); }

		public static Vector5 operator *(Vector5 a, float k)
		{ return new Vector5(a.x*k, a.y*k, a.z*k, a.w*k, a.t*k); }
	}

	/// <summary>
	/// Shows only the four faction values, each scaled by MultiplierUI.
	/// </summary>
	public override string ToString()
	{
		string val = string.Empty;
		val += "N" + (natives*MultiplierUI) + ", ";
		val += "B" + (bandit*MultiplierUI) + ", ";
		val += "U" + (union*MultiplierUI) + ", ";
		val += "C" + (confederate*MultiplierUI) + ", ";
		return val;
	}

	/// <summary>
	/// Signed percentage text for one faction; any other fraction gives an empty string.
	/// </summary>
	public string GetTxtValue(EFraction fraction)
	{
		switch( fraction )
		{
		case EFraction.Natives:			return Formater(natives);
		case EFraction.Bandit:			return Formater(bandit);
		case EFraction.Union:			return Formater(union);
		case EFraction.Confederate:		return Formater(confederate);
		default:						return string.Empty;
		}
	}
	
	string Formater(float v)
	{
		return UIHelper.NumberWithSignToString(v * Reputation.MultiplierUI); 
	}

	/// <summary>
	/// One decay step per day; zero or negative days change nothing.
	/// </summary>
	public void DecrementByTime(int days)
	{
		for(int i = 0, e = days; i < e; ++i)
		{
			natives		= DecrementFractionValueByTime(natives);
			bandit		= DecrementFractionValueByTime(bandit);
			union		= DecrementFractionValueByTime(union);
			confederate	= DecrementFractionValueByTime(confederate);;
		}
	}

	/// <summary>
	/// Only positive values decay. The curve gives a drop in display units, so a curve value of 5
	/// at 0.5 gives 0.5 - 0.05 = 0.45. The result never drops below 0.
	/// </summary>
	public float DecrementFractionValueByTime(float val)
	{
		if( val <= 0 )
		{
			return val;
		}

		val = Mathf.Clamp01(val);
		float v = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.decrementReputation.Evaluate(val);
		return Mathf.Clamp01(val - v/MultiplierUI);
	}

	/// <summary>
	/// True only when each of the five fields of a is at least b's, so equal reputations count as
	/// greater.
	/// </summary>
	public static bool operator >(Reputation a, Reputation b)
	{
		if (a.natives >= b.natives &&
		    a.bandit >= b.bandit && 
		    a.union >= b.union && 
		    a.confederate >= b.confederate && 
		    a.hero >= b.hero)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Defined as the negation of &gt;, so a reputation falling short of b in any field counts as
	/// less.
	/// </summary>
	public static bool operator <(Reputation a, Reputation b)
	{
		return !(a > b);
	}

	/// <summary>
	/// Returns a new Reputation with hero taken from a and no clamping.
	/// </summary>
	public static Reputation operator +(Reputation a, Reputation b)
	{
		Reputation c = new Reputation(a);
		c.natives += b.natives;
		c.bandit += b.bandit;
		c.union += b.union;
		c.confederate += b.confederate;

		return c;
	}

	/// <summary>
	/// Like +, but subtracts the four faction values.
	/// </summary>
	public static Reputation operator -(Reputation a, Reputation b)
	{
		Reputation c = new Reputation(a);
		c.natives -= b.natives;
		c.bandit -= b.bandit;
		c.union -= b.union;
		c.confederate -= b.confederate;

		return c;
	}
}
