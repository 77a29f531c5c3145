/*
 * Moves a horse-drawn wagon back and forth between a start and a destination object, pausing a
 * randomised interval between trips. In Wait, Update counts up to _waitTime and then puts the
 * wagon at start. In Move, it lerps toward destination over _totalMoveTime. Each frame it calls
 * UpdateStates with the current speed, which acts only when the speed has changed. It then
 * recomputes the trip time, scales the wagon animation and picks each horse's gait. Shadow proxy
 * objects are shown only while realtime shadows are off.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using UnityEngine;

public class Equipage : MonoBehaviour
{
	private const float FPS = 30; // Used for calculations only

	private const float BigWheelRadius = 1.0f; // One Meters
	private const float BigWheelCircumference = BigWheelRadius * 2.0f * Mathf.PI;

	private const int WheelOneCycleRotationFramesCount = 50; // Number got from Max (number of frames for Wagon_Movement_Anim)
	private const float AminationPlayCycleTime = WheelOneCycleRotationFramesCount / FPS; // 50 * 1frame / 30frames = 50 / 30

	/// <summary>
	/// The ground speed at which wagon animation speed 1 turns the wheel without sliding: 6.2832 m
	/// per 1.6667 s cycle.
	/// </summary>
	private const float AnimationMovementSpeed = (BigWheelCircumference / AminationPlayCycleTime); // 2*PI* / 50 / 30 = 3.7699 m/s

	public TransportView leftHorse;
	public TransportView rightHorse;
	public List<GameObject> shadows;
	private bool _prevShadows;
	private readonly int _riderMoveForce = Animator.StringToHash("RiderMoveForce");

	private AnimatedTransportView _lHorse;
	private AnimatedTransportView _rHorse;

	public Animator rider;
	public Animator wagon;

	public GameObject start;
	public GameObject destination;
	public float speed;
	private float _prewSpeed;

	public float interval;
	public float intervalDeviation;
	private float _waitTime;

	public enum EEquipageState
	{
		Move,
		Wait
	}
	public EEquipageState state;

	private float _waitTimer;
	private float _moveTimer;
	private float _totalMoveTime;

	[UsedImplicitly]
	private void Start()
	{
		// With interval 5 and deviation 2, the first wait falls between 3 and 7 seconds.
		_waitTime = Mathf.Clamp(interval + UnityEngine.Random.Range(-intervalDeviation, intervalDeviation), 0, interval + intervalDeviation);

		if (leftHorse != null)
		{
			_lHorse = new AnimatedTransportView(leftHorse.transform);
		}

		if (rightHorse != null)
		{
			_rHorse = new AnimatedTransportView(rightHorse.transform);
		}

		if (rider != null)
		{
			rider.SetFloat(_riderMoveForce, 0.1f);
			rider.SetLayerWeight(2, 1);
			rider.SetLayerWeight(3, 1);
		}

		UpdateShadow();
	}

	private void UpdateShadow()
	{
		foreach (var it in shadows)
		{
			if (it != null)
			{
				it.gameObject.SetActive(!Options.UseRealtimeShadows);
			}
		}
	}

	[UsedImplicitly]
	private void Update()
	{
		if (_prevShadows != Options.UseRealtimeShadows)
		{
			_prevShadows = Options.UseRealtimeShadows;
			UpdateShadow();
		}

		if (state == EEquipageState.Wait)
		{
			if (_waitTimer >= _waitTime)
			{
				_waitTimer = 0;
				_moveTimer = 0;
				state = EEquipageState.Move;
				_waitTime = interval + Game.random.Range(-intervalDeviation, intervalDeviation);
				transform.position = start.transform.position;
			}
			else
			{
				_waitTimer += Time.deltaTime;
			}
		}

		if (state == EEquipageState.Move)
		{
			// Before UpdateStates has ever run, the trip time is 0. A wagon starting in Move
			// therefore skips the lerp and switches to Wait on its first frame.
			if (_totalMoveTime > 0)
			{
				transform.position = Vector3.Lerp(start.transform.position, destination.transform.position, _moveTimer / _totalMoveTime);
			}

			transform.forward = (destination.transform.position - start.transform.position).normalized;

			_moveTimer += Time.deltaTime;
			if (_moveTimer >= _totalMoveTime)
			{
				_moveTimer = 0;
				// Setting the stored speed to 0 makes the following UpdateStates(speed) see a
				// change. It then re-derives the trip time and gait for the next trip.
				UpdateStates(0);
				state = EEquipageState.Wait;
			}
		}

		UpdateStates(speed);
	}

	private void UpdateStates(float inSpeed)
	{
		if (MathHelper.AreFloatsNotEqual(_prewSpeed, inSpeed))
		{
			// With 30 m between the points and speed 3, a trip lasts 10 s. Speed 0 gives an
			// infinite time, so the lerp fraction stays 0.
			_totalMoveTime = Vector3.Distance(start.transform.position, destination.transform.position) / speed;

			_prewSpeed = inSpeed;

			// Skipped while paused, which also keeps timeScale out of a division by zero.
			if (wagon != null && Time.timeScale > 0)
			{
				float wagonSpeed = inSpeed / AnimationMovementSpeed / Time.timeScale;
				// The timeScale factors cancel, leaving |inSpeed| / 3.7699; speed 7.54 plays the
				// wheel animation at 2x.
				wagon.speed = Mathf.Abs(Time.timeScale * wagonSpeed);
			}

			// Change Horse state only when SPEED has really changed!
			float minTrotSpeed = (SpecialModifiers.Context.horseMaxTrotSpeed * MathHelper.CnvMileToMeter / 60.0f / 60.0f);
			float minGallopSpeed = (SpecialModifiers.Context.horseMinGallopSpeed * MathHelper.CnvMileToMeter / 60.0f / 60.0f);

			// At or below 0.05 the horses idle, up to the trot bound they walk, up to the gallop
			// bound they trot, and above it they run. The final else is reached only when a NaN is
			// compared.
			if (inSpeed <= 0.05f) // very low moving speed
			{
				if (_lHorse != null) _lHorse.Visit(BaseState.Factory.Idle);
				if (_rHorse != null) _rHorse.Visit(BaseState.Factory.Idle);
			}
			else if (inSpeed > 0.05f && inSpeed <= minTrotSpeed) // slow moving speed
			{
				if (_lHorse != null) _lHorse.Visit(BaseState.Factory.Walk);
				if (_rHorse != null) _rHorse.Visit(BaseState.Factory.Walk);
			}
			else if (inSpeed > minTrotSpeed && inSpeed <= minGallopSpeed)  // midle moving speed
			{
				if (_lHorse != null) _lHorse.Visit(BaseState.Factory.Trot);
				if (_rHorse != null) _rHorse.Visit(BaseState.Factory.Trot);
			}
			else if (inSpeed > minGallopSpeed ) // fast moving speed
			{
				if (_lHorse != null) _lHorse.Visit(BaseState.Factory.Run);
				if (_rHorse != null) _rHorse.Visit(BaseState.Factory.Run);
			}
			else
			{
				if (_lHorse != null) _lHorse.Visit(BaseState.Factory.Idle);
				if (_rHorse != null) _rHorse.Visit(BaseState.Factory.Idle);
			}
		}
	}
}
