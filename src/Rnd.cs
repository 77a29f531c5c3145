using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Random number generator wrapper that can save and load its state.
/// </summary>
public class Rnd : BaseRandom {
	[Serializable]
	public class Data {
		public int seed;
	}
	
	#region Fields
	
	/// <summary>
	/// Engine generator state kept per instance and reinstalled before each draw, so other users of
	/// the global generator do not shift this sequence.
	/// </summary>
	private int currentSeed;
	
	/// <summary>
	/// Random number generator's state storage.
	/// </summary>
	private readonly Stack<int> seedStack = new Stack<int>();

	#endregion

	#region Constructors
	
	/// <summary>
	/// Initializes a new instance of the <see cref="Rnd"/> class.
	/// </summary>
	public Rnd() {
		// Masking the ticks keeps the upper bound non-negative before it is used as an exclusive
		// range.
		currentSeed = Random.seed = Random.Range(0, (int)(DateTime.Now.Ticks & 0x0FFFFFFF));
	}

	#endregion

	#region Methods

	public void Load(Data data) {
		currentSeed = Random.seed = data.seed;
	}

	public Data Save() {
		return new Data {
			seed = currentSeed
		};
	}

	#endregion

	#region Inherited members

	public override float Value {
		get {
			// Restore, draw, then capture: skipping the capture would make the next call repeat
			// the same result.
			Random.seed = currentSeed;
			float result = Random.value;
			currentSeed = Random.seed;
			return result;
		}
	}

	public override float Range(float min, float max) {
		Random.seed = currentSeed;
		float result = Random.Range(min, max);
		currentSeed = Random.seed;
		return result;
	}

	public override int Range(int min, int max) {
		Random.seed = currentSeed;
		int result = Random.Range(min, max);
		currentSeed = Random.seed;
		return result;
	}

	#endregion

	#region New

	/// <summary>
	/// Switches to new seed to tame randomness in strategic situations. 
	/// </summary>
	public void PushSeed(int newSeed) {
		// Saves the global generator's seed rather than currentSeed, so PopSeed restores whatever
		// the engine held at push time.
		seedStack.Push(Random.seed);
		currentSeed = Random.seed = newSeed;
	}
	
	public void PopSeed() {
		// Throws InvalidOperationException when called more times than PushSeed.
		currentSeed = Random.seed = seedStack.Pop();
	}

	#endregion
}
