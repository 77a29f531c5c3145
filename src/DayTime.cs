/*
 * Drives the sun light and the ambient render settings from the game's day fraction. Start turns
 * sunrise and sunset hours into day fractions plus timing offsets, then Update rotates the light,
 * picks an ambient colour by phase, and scales sun intensity, shadows and fog from curves.
 */
using JetBrains.Annotations;
using UnityEngine;


public class DayTime : MonoBehaviour
{
	public Light sun;

	public float sunIntensityKoeff = 1;
	public float sunShadowsKoeff = 1;

	public AnimationCurve angleCurve = new AnimationCurve();
	public AnimationCurve sunPowerCurve = new AnimationCurve();
	public AnimationCurve ambientPowerCurve = new AnimationCurve();

	public Color nightColor;
	public Color morningColor;
	public Color eveningColor;	
	public Color zenithColor;

	public float baseAngle = 80;

	/// <summary>
	/// Lengths in hours of the four colour transitions: x and y follow sunrise (night to morning,
	/// morning to zenith), z and w follow sunset (zenith to evening, evening to night).
	/// </summary>
	public Vector4 timing = new Vector4(0.5f,0.5f,1,0.5f);

	private float _daytime;
	private float _sunRise;
	private float _sunRise2;
	private float _sunRise3;
	private float _sunSet;
	private float _sunSet2;
	private float _sunSet3;

	private float _fogStart;

	[UsedImplicitly]
	private void Start()
	{
		if (sun == null)
		{
			sun = GetComponent<Light>();
		}

		_sunRise = Game.timeLine.sunRiseHour / 24f;
		// e.g. sunrise hour 6 gives 0.25; with timing.x 0.5, _sunRise2 is 0.25 + 0.5/24, about
		// 0.271.
		_sunRise2 = _sunRise + timing.x / 24f;
		_sunRise3 = _sunRise2 + timing.y / 24f;
		_sunSet = Game.timeLine.sunSetHour / 24f;
		_sunSet2 = _sunSet + timing.z / 24f;
		_sunSet3 = _sunSet2 + timing.w / 24f;

		_fogStart = RenderSettings.fogStartDistance;

		// Runs Update once so lighting is set before the first frame.
		Update();
	}
	[UsedImplicitly]
	public void Update()
	{
		
		if (SpecialModifiersDebugFlags.Context.worldMapTest && WorldMapSwitcher.Instance.IsVisible)
		{
			_daytime = 0.5f;
		}
		else
		{
			_daytime = Game.timeLine.DayTime01;
		}


		// angleCurve maps the day fraction to turns added to baseAngle, about a tilted axis.
		transform.rotation = Quaternion.AngleAxis(baseAngle + 360 * angleCurve.Evaluate(_daytime), Vector3.left + 0.45f * Vector3.up);

		Color ambientColor = nightColor;

		// At exactly _sunSet3 no branch matches, so the nightColor set above stays.
		if (_daytime > _sunSet3 || _daytime < _sunRise)
		{
			ambientColor = nightColor;
		}
		else if (_daytime >= _sunRise && _daytime < _sunRise2)
		{
			ambientColor = Color.Lerp(nightColor, morningColor,(_daytime - _sunRise)/(_sunRise2 - _sunRise));
		}
		else if (_daytime >= _sunRise2 && _daytime < _sunRise3)
		{
			
			ambientColor = Color.Lerp (morningColor,zenithColor, (_daytime - _sunRise2) / (_sunRise3 - _sunRise2));
		}
		else if (_daytime >= _sunRise3 && _daytime < _sunSet)
		{
			ambientColor = zenithColor;
		}
		else if (_daytime >= _sunSet && _daytime < _sunSet2)
		{
			ambientColor = Color.Lerp (zenithColor, eveningColor,(_daytime - _sunSet) / (_sunSet2 - _sunSet));
		}
		else if (_daytime >= _sunSet2 && _daytime < _sunSet3)
		{
			ambientColor = Color.Lerp (eveningColor, nightColor, (_daytime - _sunSet2) / (_sunSet3 - _sunSet2));
		}

		float ambientPower = ambientPowerCurve.Evaluate(_daytime);


		RenderSettings.ambientLight = ambientColor;
		RenderSettings.ambientIntensity = ambientPower;

		float sunPower = sunPowerCurve.Evaluate(_daytime);

		sun.color = ambientColor;
		sun.intensity = sunIntensityKoeff * sunPower;
		sun.shadowStrength = sunShadowsKoeff*sunPower;
		sun.shadows = Options.UseRealtimeShadows
			? LightShadows.Soft
			: LightShadows.None;


		// Fog starts farther out as sun power falls: at power 0 it begins 100 units past the
		// distance saved in Start.
		RenderSettings.fogStartDistance = _fogStart +  (1 - sunPower) * 100f;
	}
}
