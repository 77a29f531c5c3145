using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World HP bar for a carriage, instantiated from a Resources prefab.
/// </summary>
public class CarriageHPBar : MonoBehaviour
{
	private const string PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/CarriageHpBar";

	public Image carriageHPBar;

	private bool _visible = true;

	private bool _labelsShown = true;

	/// <summary>
	/// Returns null when the prefab cannot be loaded.
	/// </summary>
	public static CarriageHPBar Create(Transform parent = null)
	{
		GameObject gameObject = Preloader.LoadPrefab("Database/System/DialogSystem/NewGUI/HPBars/CarriageHpBar", string.Empty, true);
		if (gameObject != null)
		{
			GameObject gameObject2 = (GameObject)UnityEngine.Object.Instantiate(gameObject);
			if (gameObject2 != null)
			{
				if (parent != null)
				{
					gameObject2.transform.SetParent(parent, instantiateInWorldSpace: false);
				}
				return gameObject2.GetComponent<CarriageHPBar>();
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

	/// <summary>
	/// Visibility is re-checked every frame, so the global HP-label toggle overrides Visible.
	/// </summary>
	private void Update()
	{
		bool flag = Game.showHPLabels;
		if (_labelsShown != flag)
		{
			_labelsShown = flag;
			foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
			{
				graphic.enabled = flag;
			}
		}
	}

	/// <summary>
	/// relativeHp is a fill fraction; Image clamps it to 0..1.
	/// </summary>
	public void SetHP(float relativeHp)
	{
		if (carriageHPBar != null)
		{
			carriageHPBar.fillAmount = relativeHp;
		}
	}
}
