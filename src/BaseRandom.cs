using System;

/// <summary>
/// Base class for random number generators.
/// </summary>
public abstract class BaseRandom {
	/// <summary>
	/// Gets next random float value in range [0.0 ; 1.0].
	/// </summary>
	/// <value>Random floating point value.</value>
	public abstract float Value { get; }

	/// <summary>
	/// Returns a random float number.
	/// </summary>
	/// <param name="min">Minimum value inclusive.</param>
	/// <param name="max">Maximum value inclusive.</param>
	public abstract float Range(float min, float max);

	/// <summary>
	/// Returns a random integer number.
	/// </summary>
	/// <param name="min">Minimum value inclusive.</param>
	/// <param name="max">Maximum value exclusive.</param>
	public abstract int Range(int min, int max);
}
