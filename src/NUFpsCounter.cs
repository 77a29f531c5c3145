/*
 * Measures frame rate every frequency seconds in an endless coroutine. While debug info and debug
 * tools are both on, it shows the current, minimum and maximum values in colour; otherwise it
 * clears the label.
 */
using System;
using System.Collections;

using UnityEngine;

public class NUFpsCounter : MonoBehaviour
{
	public UnityEngine.UI.Text nuLabel;
	public float frequency = 0.5f;

	private int _minFps;
	private int _maxFps;

	private void Start()
	{
		StartCoroutine(FPS());
		if (nuLabel != null) nuLabel.text = string.Empty;
		// Starting the minimum at 2000 lets the first real sample replace it. The coroutine reads
		// these values only after its first wait.
		_minFps = 2000;
		_maxFps = 0;
	}

	private IEnumerator FPS()
	{
		for (;;)
		{
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;

			yield return new WaitForSeconds(frequency);

			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;

			if (Game.showDebugInfo && SpecialModifiers.Context.enableDebugTools)
			{
				// Real time is used, so 15 frames in 0.5 s gives 30 fps whatever Time.timeScale
				// is.
				int fps = Mathf.RoundToInt(frameCount / timeSpan);

				// Minimum and maximum update only while shown and persist across toggles.
				_minFps = Math.Min(_minFps, fps);
				_maxFps = Math.Max(_maxFps, fps);

				string textFps = ("fps: " + fps).SetColor(GetColor(fps, false));
				string textMinMax = ("min " + _minFps).SetColor(GetColor(_minFps)) + (", max " + _maxFps).SetColor(GetColor(_maxFps));
				nuLabel.text = textFps + Environment.NewLine + textMinMax.SetSize(48);
			}
			else
			{
				nuLabel.text = string.Empty;
			}
		}
	}

	private Color GetColor(int val, bool isTransparent = true)
	{
		// Below 30 is red, 30–49 yellow and 50 or more green. Min and max use 0.8 alpha; the
		// current value stays opaque.
		Color res = val < 30 ? Color.red : val < 50 ? Color.yellow : Color.green;
		if (isTransparent) res.a = 0.8f;
		return res;
	}
}
