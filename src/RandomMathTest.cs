/*
 * Checks both random generators. The Unity-backed one must stay inside its bounds. DummyRandom
 * must replay its predefined values in order, wrap around when they run out, and return zero when
 * it has none. Every DummyRandom case goes through CheckRandom, which calls a delegate repeatedly
 * and compares each result with the expected cycling sequence.
 */
using NUnit.Framework;
using System;
using UnityEngine;

/// <summary>
/// Tests for random number generators.
/// </summary>
[TestFixture]
[Ignore("All logic is testing Unity3D")]
public class RandomMathTest : BaseTest {
	private const float Min = -10f;
	private const float Max = 10f;

#region Fields

	/// <summary>
	/// Tested random number generator. 
	/// </summary>
	private BaseRandom _random;

#endregion

	[Test]
	public void Unity3dRandomTest()
	{
		_random = new Unity3dRandom();

		// float [0...1]
		float randomValue = _random.Value;
		Assert.IsTrue(randomValue >= 0 && randomValue <= 1);
		randomValue = _random.Range(Min, Max);
		Assert.IsTrue(randomValue >= Min && randomValue <= Max);
	}

	[Test]
	public void DummyRandomTest() {
		float[] testValues = new[] {
			0.1f,
			0.2f,
			1.0f
		};
		DummyRandom dummyRandom = new DummyRandom(testValues, DummyRandom.UseForValueFlag | DummyRandom.UseForIntRangeFlag | DummyRandom.UseForFloatRangeFlag);
		_random = dummyRandom;
		Func<float> randomMethod = () => _random.Value;

		// Five calls over three values wrap past the end, so the expected sequence is 0.1, 0.2,
		// 1.0, 0.1, 0.2.
		int cycles = 5;
		CheckRandom(testValues, cycles, randomMethod);

		testValues = new float[] { 0.33f };
		dummyRandom.Values = testValues;
		cycles = 3;
		CheckRandom(testValues, cycles, randomMethod);

		testValues = null;
		// Assigning null makes the length zero, so each call should yield 0.0.
		dummyRandom.Values = null;
		cycles = 2;
		CheckRandom(testValues, cycles, randomMethod);

		testValues = new [] {
			-9f, 5f, -6f, 0f,
		};
		dummyRandom.Values = testValues;
		randomMethod = () => _random.Range(Min, Max);

		cycles = 10;
		CheckRandom(testValues, cycles, randomMethod);
	}

	private static void CheckRandom(float[] values, int cycles, Func<float> randomMethod) {
		int valuesCount = values != null ? values.Length : 0;
		for(int step = 0, iterations = cycles ; step < iterations ; step++) {
			float size = randomMethod();
			// Taking step modulo the count mirrors DummyRandom's wraparound: step 7 over four
			// values expects values[3], which is 0.
			Assert.IsTrue(Mathf.Approximately(size, valuesCount > 0 ? values[step % valuesCount] : 0.0f));
		}
	}
}
