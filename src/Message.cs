/*
 * Serializable dialog data: caption, header, banner, body paragraphs, button text and display
 * flags. The parameterless constructor leaves an empty body list. One constructor wraps a single
 * string in a new list, and the other keeps the caller's list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class Message
{
	public string caption;
	public string header;
	public Sprite banner;

	[Multiline]
	public List<string> text;

	public string buttonYesText;
	public bool countdownAfter;
	public bool useNotesDialog;

	public bool showMessage = true;
	public bool localized = true;

	public Message()
	{
		text = new List<string>();
		showMessage = true;
		localized = true;
	}

	public Message(string _caption, string _text, string _buttonText, string _header = null, bool _localized = true, bool countdown = false, Sprite _banner = null)
	{
		caption = _caption;
		header = _header;
		text = new List<string>();
		text.Add(_text);
		buttonYesText = _buttonText;
		showMessage = true;
		localized = _localized;
		countdownAfter = countdown;
		banner = _banner;
	}

	public Message(string _caption, List<string> _text, string _buttonText, string _header = null, bool _localized = true, bool countdown = false, Sprite _banner = null)
	{
		caption = _caption;
		header = _header;
		// The list is shared by reference, so later edits by the caller appear in the message. A
		// null argument leaves text null.
		text = _text;
		buttonYesText = _buttonText;
		showMessage = true;
		localized = _localized;
		countdownAfter = countdown;
		banner = _banner;
	}
}
