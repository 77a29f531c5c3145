using System;
using UnityEngine;

[ExecuteInEditMode]
public class Conversation : MonoBehaviour {
	public ConversationData data;
}

[Serializable]
public class ConversationData
{
	public TextAssetRef dialogData;
	public WariantFList dialogWArgs;
	public string Name;
	public SpriteRef sprite;
	public Vector3 zoomOffset;

	public ConversationData ()
	{
		dialogData = new TextAssetRef ();
		dialogWArgs = new WariantFList ();
		sprite = new SpriteRef ();
	}

	public ConversationData(ConversationData other)
	{
		// The copy takes new wrappers for each reference, so edits to the copy do not touch the
		// source; Name and zoomOffset are copied by value.
		Name = other.Name;
		zoomOffset = other.zoomOffset;
		dialogData = other.dialogData != null ? new TextAssetRef (other.dialogData) : null;
		dialogWArgs = other.dialogWArgs != null ? new WariantFList (other.dialogWArgs) : null;
		sprite = other.sprite != null ? new SpriteRef (other.sprite) : null;
	}
}
