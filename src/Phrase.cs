/*
 * Holds one weighted dialog line. A copy keeps the text and weight, and a blank phrase gets weight
 * 1.
 */
using System;
using UnityEngine;

[Serializable]
public class Phrase
{
	public string text;

	[Range(0f, 1f)]
	public float probability;

	public Phrase(Phrase other = null)
	{
		if (other != null)
		{
			text = other.text;
			probability = other.probability;
		}
		else
		{
			probability = 1f;
		}
	}
}
