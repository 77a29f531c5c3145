/*
 * Forwards every call to Unity's global Random, after reseeding it from the clock's ticks, cast to
 * int, when constructed.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Unity3dRandom : BaseRandom {
	public Unity3dRandom() {
		Random.seed = (int)DateTime.Now.Ticks;
	}

	public override float Value {
		get { return Random.value; }
	}

	public override float Range(float min, float max) {
		return Random.Range(min, max);
	}
	
	public override int Range(int min, int max) {
		return Random.Range(min, max);
	}
}
