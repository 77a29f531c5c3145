/*
 * Creates a world-space carriage health bar from a prefab. SetHP sets its fill. Update shows or
 * hides all of its graphics to follow the global HP-label setting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CarriageHPBar : MonoBehaviour
{
	private const string PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/CarriageHpBar";

	public Image carriageHPBar;

	private bool _visible = true;

	private bool _labelsShown = true;

	/// <summary>
	/// Returns null when the prefab fails to load or the instance lacks this component.
	/// worldPositionStays false keeps the prefab's local layout under the new parent.
	/// </summary>
	public static CarriageHPBar Create(Transform parent = null)
	{
		GameObject prefab = Preloader.LoadPrefab("Database/System/DialogSystem/NewGUI/HPBars/CarriageHpBar", string.Empty, true);
		if (prefab != null)
		{
			GameObject instance = UnityEngine.Object.Instantiate(prefab);
			if (instance != null)
			{
				if (parent != null)
				{
					instance.transform.SetParent(parent, worldPositionStays: false);
				}
				return instance.GetComponent<CarriageHPBar>();
			}
		}
		return null;
	}

	public bool Visible
	{
		get
		{
			return _visible;
		}
		set
		{
			_visible = value;
			base.gameObject.SetActive(value);
		}
	}

	private void Update()
	{
		bool showLabels = Game.showHPLabels;
		// _labelsShown starts true, so graphics are switched only when the setting differs from
		// what is shown. Inactive children are included.
		if (_labelsShown != showLabels)
		{
			_labelsShown = showLabels;
			foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
			{
				graphic.enabled = showLabels;
			}
		}
	}

	public void SetHP(float relativeHp)
	{
		if (carriageHPBar != null)
		{
			carriageHPBar.fillAmount = relativeHp;
		}
	}
}
