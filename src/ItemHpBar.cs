/*
 * Creates a world-space health bar for an item from its prefab. SetHP sets the fill, and Update
 * switches its graphics on or off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemHpBar : MonoBehaviour
{
	private const string PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/ItemHpBar";

	public Image hpBar;

	private bool _visible = true;

	private bool _shown = true;

	public static ItemHpBar Create(Transform parent = null)
	{
		GameObject prefab = Preloader.LoadPrefab("Database/System/DialogSystem/NewGUI/HPBars/ItemHpBar", string.Empty, true);
		if (prefab != null)
		{
			GameObject instance = UnityEngine.Object.Instantiate(prefab);
			if (instance != null)
			{
				if (parent != null)
				{
					instance.transform.SetParent(parent, worldPositionStays: false);
				}
				return instance.GetComponent<ItemHpBar>();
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
		// Graphics show only while Visible and the global HP-label setting are both true. They are
		// toggled, inactive children included, only when that result changes.
		bool shown = Visible && Game.showHPLabels;
		if (_shown != shown)
		{
			_shown = shown;
			foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
			{
				graphic.enabled = shown;
			}
		}
	}

	public void SetHP(float relativeHp)
	{
		if (hpBar != null)
		{
			hpBar.fillAmount = relativeHp;
		}
	}
}
