using UnityEngine;

/// <summary>
/// Predefines random values.
/// </summary>
public class DummyRandom : BaseRandom {
	/// <summary>Use for static random number value.</summary>
	public const byte UseForValueFlag = 1;
	/// <summary>Use for static random number in the int range.</summary>
	public const byte UseForIntRangeFlag = 2;
	/// <summary>Use for static random number in the float range.</summary>
	public const byte UseForFloatRangeFlag = 4;

	#region Fields

	/// <summary>
	/// Current position in the array.
	/// </summary>
	private int _pointer;

	/// <summary>
	/// Array length.
	/// </summary>
	private int _length;

	/// <summary>
	/// Static values array.
	/// </summary>
	private float[] _values;

	/// <summary>
	/// Configuration flags.
	/// </summary>
	private readonly byte _flags;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="DummyRandom"/> class.
	/// </summary>
	public DummyRandom() {
		// With no values array, every flagged call goes through NextValue and returns 0.0f.
		_flags = UseForValueFlag | UseForIntRangeFlag | UseForFloatRangeFlag;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DummyRandom"/> class
	/// </summary>
	/// <param name="values">Static random number values list.</param>
	/// <param name="flags">Use this values for method parameters.</param>
	public DummyRandom(float[] values, byte flags = UseForValueFlag | UseForIntRangeFlag | UseForFloatRangeFlag) {
		// Goes through the property so the pointer and cached length are reset together with the
		// array.
		Values = values;
		_flags = flags;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets or sets the predefined random values.
	/// </summary>
	public float[] Values {
		get { return _values; }
		set {
			_values = value;
			_pointer = 0;
			// A null array gives length 0, which NextValue treats as "return zero" rather than
			// indexing.
			_length = _values != null ? _values.Length : 0;
		}
	}

	#endregion

	#region Inherited members

	public override float Value {
		// A clear flag falls back to the engine generator, so unflagged calls are not repeatable.
		get { return (_flags & UseForValueFlag) != 0 ? NextValue() : Random.value; }
	}

	public override float Range(float min, float max) {
		return (_flags & UseForFloatRangeFlag) != 0 ? NextValue() : Random.Range(min, max);
	}

	#endregion

	/// <summary>
	/// Returns next static value or zero if there are none.
	/// </summary>
	/// <returns>Next static value or <c>0.0f</c>.</returns>
	private float NextValue() {
		// Wraps around, so values repeat in order: with {0.1, 0.2, 1.0}, the fourth call returns
		// 0.1 again.
		if (_pointer >= _length) {
			_pointer = 0;
		}
		return _length > 0 ? _values[_pointer++] : 0.0f;
	}

	/// <summary>
	/// Returns a random integer number.
	/// </summary>
	/// <param name="min">Minimum value inclusive.</param>
	/// <param name="max">Maximum value exclusive.</param>
	public override int Range(int min, int max) {
		// The stored float is truncated toward zero and min/max are ignored: 2.9 gives 2, -6.7
		// gives -6.
		return (_flags & UseForIntRangeFlag) != 0 ? (int)NextValue() : Random.Range(min, max);
	}
}
