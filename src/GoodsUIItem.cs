/*
 * Holds the UI references for one goods entry: count text, contraband marker, icon and tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class GoodsUIItem : MonoBehaviour
{
	public Text count;

	public Image contraband;

	public Image icon;

	public NUToolTip tooltip;

	[HideInInspector]
	public bool isEnabled;
}
