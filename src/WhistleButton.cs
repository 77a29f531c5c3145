/*
 * Animates a locomotive whistle control. The handle swings idly on an 8 second curve, and Run
 * plays a 2 second pull that lowers the handle, stretches the cable and drives steam emission
 * while triggering the train's Whistle.
 */
using System.Collections;
using UnityEngine;

public class WhistleButton : MonoBehaviour
{
	public AnimationCurve ACIdleRotation;

	public AnimationCurve ACWhistleAction;

	public Transform whistleHandle;

	public Transform whistleCable;

	public GameObject whisleSteam;

	public Transform whistleRoot;

	private float _elapsedTime;

	private float _whistleScale;

	/// <summary>
	/// Static, so every instance shares it; each new Horn resets it to 0.
	/// </summary>
	private static float _elapsedWhislteTime;

	private Whistle _whistle;

	protected void Start()
	{
		GameObject gameObject = GameObject.Find("gui:StWhistleRope");
		if (gameObject != null)
		{
			// Base cable scale; it stays 0 if the rope object is not found.
			_whistleScale = gameObject.transform.localScale.y;
		}
		_elapsedWhislteTime = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.whistleWorkTime;
		_whistle = Train.userTrain.Locomotive.Engine.Whistle;
	}

	protected void Update()
	{
		_elapsedTime += Time.deltaTime;
		if (_elapsedTime < 8f)
		{
			// Handle yaw starts at -200 and adds 6 times the curve value over each 8 second cycle.
			whistleHandle.transform.localEulerAngles = new Vector3(0f, 6f * ACIdleRotation.Evaluate(_elapsedTime / 8f) - 200f, 0f);
		}
		else
		{
			_elapsedTime = 0f;
		}
	}

	public void Run()
	{
		if (_whistle.IsEnable && _whistle.CanUse)
		{
			StartCoroutine("Horn");
			_whistle.Run();
		}
	}

	protected IEnumerator Horn()
	{
		_elapsedWhislteTime = 0f;
		while (_elapsedWhislteTime < 2f)
		{
			float t = ACWhistleAction.Evaluate(_elapsedWhislteTime / 2f);
			// At t = 0.5 the handle sits at -4.433401 and the cable is 1.8 times its base scale.
			whistleHandle.localPosition = new Vector3(0f, -2.533401f - t * 3.8f, 0f);
			whistleCable.localScale = new Vector3(1f, _whistleScale * (1f + 1.6f * t), 1f);
			whisleSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().maxEmission = t * 120f;
			whisleSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().minEmission = t * 90f;
			whisleSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().maxEnergy = t * 2f;
			// Uses a 2.5 second span, so steam size lags behind the other values.
			whisleSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().maxSize = ACWhistleAction.Evaluate(_elapsedWhislteTime / 2.5f) * 0.35f;
			yield return null;
			_elapsedWhislteTime += Time.deltaTime;
			if (_elapsedWhislteTime >= 2f)
			{
				whisleSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().maxEmission = 0f;
			}
		}
	}
}
