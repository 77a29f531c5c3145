/*
 * Shows a timed progress bar. Each UpdateBar call sets the fill and text, turns the canvas toward
 * the camera and shows it for showTime seconds. After that, Update hides it by setting the canvas
 * alpha to zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class JointProgressBar : MonoBehaviour
{
	private const string PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/JointProgressBar";

	public Image fillSprite;

	public Text durationValue;

	public Color defaultTextColor;

	public Color dangerTextColor;

	public CanvasGroup mainCanvas;

	private float _timeOffset;

	public static JointProgressBar Create(Transform parent)
	{
		GameObject prefab = Preloader.LoadPrefab("Database/System/DialogSystem/NewGUI/HPBars/JointProgressBar", string.Empty, true);
		if (prefab != null)
		{
			GameObject instance = UnityEngine.Object.Instantiate(prefab);
			if (instance != null)
			{
				if (parent != null)
				{
					instance.transform.SetParent(parent, worldPositionStays: false);
				}
				return instance.GetComponent<JointProgressBar>();
			}
		}
		return null;
	}

	private void Start()
	{
		durationValue.color = defaultTextColor;
	}

	private void Update()
	{
		// Alpha stays 1 while time remains. The countdown may go below zero, which still counts as
		// hidden.
		mainCanvas.alpha = ((_timeOffset > 0f) ? 1 : 0);
		if (_timeOffset > 0f)
		{
			_timeOffset -= Time.deltaTime;
		}
	}

	public void UpdateBar(float fillAmount, string value, bool updateColor = false, float showTime = 1f)
	{
		if (Camera.main)
		{
			mainCanvas.transform.forward = Camera.main.transform.forward;
		}
		_timeOffset = showTime;
		fillSprite.fillAmount = fillAmount;
		durationValue.text = value;
		// Below 20% fill the text takes the danger color, for example at 0.15. Without
		// updateColor, the last color stays.
		if (updateColor)
		{
			durationValue.color = ((fillAmount < 0.2f) ? dangerTextColor : defaultTextColor);
		}
	}
}
