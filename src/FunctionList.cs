/*
 * A component holding five AnimationCurve fields for the Inspector; it has no behaviour of its
 * own.
 */
using System;
using UnityEngine;

#pragma warning disable CS0618 // Type or member is obsolete

[Serializable]
public class FunctionList: MonoBehaviour
{
	public AnimationCurve SpeedDependsPower;
	public AnimationCurve CoalDependsPower;
	public AnimationCurve AccelerDependsPower;
	public AnimationCurve SpeedDependsMass;
	public AnimationCurve BrakeDependsMass;
}
