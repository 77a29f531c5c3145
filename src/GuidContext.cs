/*
 * Holds a GUID string, generated fresh by the default constructor or by Reset, and offers an
 * inspector context menu that copies it to the system clipboard through a TextEditor.
 */
using System;
using UnityEngine;

[Serializable]
public class GuidContext
{
	[ROnly]
	public string strGuid;

	public GuidContext()
	{
		Reset();
	}

	public GuidContext(string strId)
	{
		strGuid = strId;
	}

	public GuidContext(GuidContext other)
	{
		strGuid = other.strGuid;
	}

	public void Reset()
	{
		strGuid = System.Guid.NewGuid().ToString();
	}

	[ContextMenu("Copy To Clipboard")]
	void CopyValueToClipboard()
	{
		TextEditor te = new TextEditor {text = strGuid};
		te.SelectAll();
		te.Copy();
	}
}
