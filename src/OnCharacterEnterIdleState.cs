/*
 * Once per completed loop of the state, sets IdleRandomForce: with probability 1 −
 * customAnimationChance one of 0, 0.2 … 1.0, otherwise 0.
 */
using System;
using UnityEngine;

public class OnCharacterEnterIdleState : StateMachineBehaviour
{
	const int switchBetweenCount = 5;
	const float step = 0.2f;
	private long _lastPlaysCount = 0;
	private readonly int _idleRandonForce = Animator.StringToHash("IdleRandomForce");
	public float customAnimationChance = 0.4f;

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The integer part of normalizedTime counts completed loops, so a change means a new loop
		// has begun.
		int playsCount = (int) stateInfo.normalizedTime;
		if(_lastPlaysCount != playsCount)
		{
			_lastPlaysCount = playsCount;
			float value = 0.0f;
			bool pickForce = UnityEngine.Random.value > customAnimationChance;
			if(pickForce)
			{
				// The integer Random.Range excludes its maximum, so it picks 0 to 5, and times 0.2
				// gives 0.0 to 1.0.
				value = UnityEngine.Random.Range(0, switchBetweenCount + 1)*step;
			}
			animator.SetFloat (_idleRandonForce, value);
		}

	}
}
