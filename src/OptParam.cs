/*
 * Produces randomised, level-scaled numeric parameters and weighted random indices. OptParam turns
 * its base value into a float with the subclass's ConvertIn, adds a per-level increment, applies a
 * relative random deviation, rounds to a multiple of roundTo, then converts back with ConvertOut.
 * The float and int subclasses supply those conversions and copy constructors. ProbsArray picks an
 * index from a list of relative weights. Every read of either Value property draws from
 * Game.random, so two reads can differ.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public abstract class OptParam<T>
{
    public T baseValue;
    public float deviation;
    public float perLevelProgress;
    public int roundTo = 1;
	public OptParam () {}

	public abstract float ConvertIn(T a);
	public abstract T ConvertOut(float a);
	[JsonIgnore]
    public T Value
    {
        get
        {
            // The level is CurrentLevel plus one, so perLevelProgress is already added once at
            // level 0.
            int level = 1 + GameLevel.CurrentLevel;
            float val = ConvertIn(baseValue);
            val += level * perLevelProgress;
            // The deviation is relative to the current value: with val 10 and deviation 0.2, the
            // draw from Range(-0.2, 0.2) moves the result to roughly 8 to 12.
            val += val * Game.random.Range(-deviation, deviation);
            if (roundTo != 0)
            {
                // This rounds to the nearest multiple of roundTo: with val 17.4 and roundTo 5,
                // 17.4 / 5 = 3.48, which rounds to 3 and gives 15. A roundTo of 0 skips this step,
                // so it never divides by zero.
                val = Mathf.RoundToInt(val / roundTo) * roundTo;
            }
            return ConvertOut(val);
        }
    }
}

[Serializable]
public class OptFloatParam : OptParam<float>
{
	public OptFloatParam ()
	{}

	public OptFloatParam(float v, float dev = 0, float lvl = 0)
	{
		baseValue = v;
		deviation = dev;
		perLevelProgress = lvl;
	}

	public OptFloatParam(OptFloatParam other)
	{
		baseValue = other.baseValue;
		deviation = other.deviation;
		perLevelProgress = other.perLevelProgress;
		roundTo = other.roundTo;
	}

	public override float ConvertIn(float a)
	{
		return a;
	}
	public override float ConvertOut(float a)
	{
		return a;
	}
}

[Serializable]
public class OptIntParam : OptParam<int>
{
	public OptIntParam()
	{}

	public OptIntParam(int v, float dev = 0, float lvl = 0)
	{
		baseValue = v;
		deviation = dev;
		perLevelProgress = lvl;
	}

	public OptIntParam(OptIntParam other)
	{
		baseValue = other.baseValue;
		deviation = other.deviation;
		perLevelProgress = other.perLevelProgress;
		roundTo = other.roundTo;
	}

	public override float ConvertIn(int a)
	{
		return a;
	}
	public override int ConvertOut(float a)
	{
		return Mathf.RoundToInt(a);
	}
}

[Serializable]
public class ProbsArray
{
	public List<float> probs;

    public ProbsArray()
    {
		probs = new List<float>(1);
    }

	public ProbsArray(ProbsArray other)
	{
		probs = new List<float>(other.probs);
	}

	public ProbsArray(List<float> _probs)
    {
		probs = new List<float>(_probs);
    }

	public void SetToZero()
	{
		probs = new List<float>() { 0f };
	}

	public void SetToOne()
	{
		probs = new List<float>() { 0f, 1f };
	}

	public int Value
	{
		get
		{
			// The weights are normalised by their sum, and each share is taken from the random
			// seed until the seed drops to zero or below. With probs {1, 3} and seed 0.5: 0.5 -
			// 0.25 = 0.25 is still positive, then 0.25 - 0.75 is negative, so the result is 1. If
			// no step reaches zero, the result stays 0.
			float pSum = 0;
			probs.ForEach(x => pSum += x);
			float seed = Game.random.Value;
			int result = 0;

			for (int i = 0, j = probs.Count; i != j; i++)
			{
				seed -= probs[i] / pSum;
				if (seed <= 0)
				{
					result = i;
					break;
				}
			}
			return result;
		}
	}
}
