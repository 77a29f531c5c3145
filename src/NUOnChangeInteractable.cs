/*
 * Mirrors the interactable state of a Toggle or Button on the same object onto other images and
 * texts by polling every frame. The Obsolete attribute with error set makes any reference to this
 * type fail to compile.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Obsolete("Deprecated class", true)]
public class NUOnChangeInteractable : MonoBehaviour
{
	[SerializeField] private Image[] otherImages;

	[SerializeField] private Text[] otherTexts;
	
	[SerializeField] private bool useSprite;
	[SerializeField] private Sprite spriteOn;
	[SerializeField] private Sprite spriteOff;
	
	[SerializeField] private bool useColor;
	[SerializeField] private Color colorOn;
	[SerializeField] private Color colorOff;
	
	
	
	/// <summary>
	/// A Toggle is taken before a Button.
	/// </summary>
	private Selectable me;

	/// <summary>
	/// Seeded in Awake, so the sprites and colours are applied only after the first change, not at
	/// start.
	/// </summary>
	private bool _interactable;
	
	void Awake()
	{
		me = GetComponent<Toggle>();
		if (me == null)
		{
			me = GetComponent<Button>();
		}
		if (me != null)
		{
			_interactable = me.interactable;
		}
	}

	void Update()
	{
		if (me == null)
		{
			return;
		}

		// Sprites and colours are updated only on a change; colours go to both the images and the
		// texts.
		if (_interactable != me.interactable)
		{
			_interactable = me.interactable;

			if (useSprite && otherImages != null)
			{
				foreach (Image img in otherImages)
				{
					img.sprite = _interactable ? spriteOn : spriteOff;
				}
			}

			if (useColor)
			{
				if (otherImages != null)
				{
					foreach (Image img in otherImages)
					{
						img.color = _interactable ? colorOn : colorOff;
					}
				}

				if (otherTexts != null)
				{
					foreach (Text text in otherTexts)
					{
						text.color = _interactable ? colorOn : colorOff;
					}
				}
			}
		}		
	}
}
