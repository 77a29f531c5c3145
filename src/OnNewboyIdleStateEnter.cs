/*
 * At the start of each new loop of the state, sets IdleForce to 1 with probability showNewsChance
 * and to 0 otherwise; loops are counted by the integer part of normalizedTime.
 */
using System;
using UnityEngine;

public class OnNewboyIdleStateEnter : StateMachineBehaviour
{
	private int _lastPlaysCount = 0;
	[Range(0.0f, 1.0f)]
	public float showNewsChance = 0.6f;
	
	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		int playsCount = (int) stateInfo.normalizedTime;
		if(_lastPlaysCount != playsCount) 
		{
			_lastPlaysCount = playsCount;
			bool chance = UnityEngine.Random.Range(0.0f, 1.0f) < showNewsChance;
			animator.SetFloat("IdleForce", chance ? 1.0f : 0.0f);
		}
	}
}
