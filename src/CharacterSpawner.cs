/*
 * Spawns a character model with its view and controller at this object's position and drives its
 * animation state from an ordered list of quest-conditioned rules. Start builds the character in
 * Idle and hides the placeholder fakeView. Each frame, Update copies this transform's facing to
 * the character and refreshes the view. After a randomised start delay, it re-evaluates the rules
 * every half second. OnEnable and OnDisable show and hide the spawned view along with this
 * component.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class CharacterSpawner : MonoBehaviour
{
	public CharacterHolder context;
	
	/// <summary>
	/// Seconds between rule checks. _time starts at 0, so the first check runs as soon as the start
	/// delay ends.
	/// </summary>
	private float _checkTime = 0.5f;

	public GameObject fakeView;

	[Serializable]
	public class ECharSpawnerState
	{
		[HideInInspector]
		public string name;
		public ECharSpawnerAction action;
		public QuestCheckList condition;
	}


	[Serializable]
	public enum ECharSpawnerAction
	{
		Idle = 0,
		Repairing = 1,
	}

	private Character _character;
	private PersonController _controller;
	private CharacterView _view;
	private float _time = 0f;
	
	public List<ECharSpawnerState> states;
	
	public float startTime;
	public float startTimeDeviation = 5f;

	[UsedImplicitly]
	private void Start ()
	{
		_character = (new Character.Factory()).CreateModel(context.Context);
		Character.Factory.Instance.CreateViewController(_character, out _view, out _controller);

		if (_view == null)
			Debug.LogError("<color=brown>Could not create character view</color>");

		_character.PrimaryState = BaseState.Factory.Idle;
		_controller.Selected = false;

		_character.Position = transform.position;

		fakeView.SetActive(false);

		// Spreads out spawners that share a startTime, e.g. startTime 3 with deviation 5 starts
		// checking somewhere between 3 and 8 seconds.
		startTime += UnityEngine.Random.Range(0f, startTimeDeviation);
	}
	
	[UsedImplicitly]
	private void Update()
	{
		Vector3 direction = transform.rotation * Vector3.forward;
		_character.Direction = direction;
		
		_view.UpdateCharacterView();

		// Once the delay runs out it is clamped to 0, so later frames pass straight through to the
		// check timer.
		startTime -= Time.deltaTime;
		if (startTime > 0f)
			return;
		else
			startTime = 0f;

		_time -= Time.deltaTime;
		if (_time > 0f)
			return;

		_time = _checkTime;
		
		bool working = false;
		// List order is priority: the first state whose condition holds picks the action and the
		// loop stops. Any action other than Repairing maps to Idle.
		foreach (ECharSpawnerState state in states)
		{	
			if (state.condition.IsOk)
			{
				switch (state.action)
				{
					case ECharSpawnerAction.Repairing:
						_character.PrimaryState = BaseState.Factory.Fix;
						working = true;
						break;

					default:
						_character.PrimaryState = BaseState.Factory.Idle;
						working = true;
						break;
				}

				break;
			}
		}

		// With no matching condition the character falls back to Idle rather than keeping its last
		// state.
		if (!working)
		{
			_character.PrimaryState = BaseState.Factory.Idle;
		}
	}
	
	[UsedImplicitly]
	private void OnEnable()
	{
		if (_view != null)
			_view.gameObject.SetActive(true);
	}

	[UsedImplicitly]
	private void OnDisable()
	{
		if (_view != null)
			_view.gameObject.SetActive(false);
	}
}
