/*
 * Switches a lamp's lights and lit models by time of day and can make the lights flicker. Start
 * registers the lamp, picks slightly randomized on and off times and caches each light's starting
 * intensity. UpdateLight applies night state, shadows and blink intensity from that state.
 */
using JetBrains.Annotations;
using UnityEngine;

public class StreetLight : MonoBehaviour
{
	public Light[] myLights;

	public GameObject[] onModels;

	public bool blinking;

	public OptFloatParam blinkPhase;

	public OptFloatParam blinkPower;

	public OptFloatParam blinkDuration;

	private float _intenseKoeff = 1f;

	private float _on;

	private float _off;

	private float[] _intenses;

	private float _blinkTick;

	private bool _blink;

	private float _blinkStart;

	private float _blinkEnd;

	private float _intenseDelta;

	[UsedImplicitly]
	private void Start()
	{
		StreetLightManager.Instance.RegisterLight(this);
		// Hours become a fraction of the day: a sunSetHour of 20 with a random value of 0.5 gives
		// (20 + 0.85 + 0.025) / 24 ≈ 0.870.
		_on = (Game.timeLine.sunSetHour + 0.85f + 0.05f * Game.random.Value) / 24f;
		_off = (Game.timeLine.sunRiseHour + 0.5f + 0.05f * Game.random.Value) / 24f;
		_intenses = new float[myLights.Length];
		int i = 0;
		int count = myLights.Length;
		while (i != count)
		{
			// Cached because blinking overwrites intensity, and the scaling always starts from
			// this base value.
			_intenses[i] = myLights[i].intensity;
			i++;
		}
	}

	public void UpdateLight()
	{
		float dayTime = Game.timeLine.DayTime01;
		// The on time comes later in the day than the off time, so night is the range that wraps
		// past midnight.
		bool isNight = dayTime > _on || dayTime < _off;
		_intenseKoeff = (isNight ? 1f : 0.3f);
		if (blinking)
		{
			_blinkTick += Time.deltaTime;
			// _blinkStart and _blinkEnd start at 0, so the first frame goes straight to the reset
			// branch and draws the first phase, duration and power.
			if (_blinkTick > _blinkStart)
			{
				_blink = true;
				if (_blinkTick > _blinkEnd)
				{
					_blink = false;
					_blinkTick = 0f;
					_blinkStart = blinkPhase.Value;
					_blinkEnd = _blinkStart + blinkDuration.Value;
					_intenseDelta = blinkPower.Value;
				}
			}
		}
		int i = 0;
		int lightCount = myLights.Length;
		while (i != lightCount)
		{
			myLights[i].enabled = (isNight || blinking);
			myLights[i].shadows = (Options.UseRealtimeShadows ? LightShadows.Soft : LightShadows.None);
			if (blinking)
			{
				myLights[i].intensity = _intenses[i] * _intenseKoeff + (_blink ? _intenseDelta : 0f);
			}
			i++;
		}
		int j = 0;
		int modelCount = onModels.Length;
		while (j != modelCount)
		{
			onModels[j].SetActive(isNight);
			j++;
		}
	}
}
