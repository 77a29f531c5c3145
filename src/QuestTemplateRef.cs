/*
 * Refers to a quest template by id; IsValid is true only for a non-empty id registered in
 * QuestManager.QuestTemplates.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class QuestTemplateRef
{
	public string id;

	public QuestTemplateRef()
	{
	}
	
	public QuestTemplateRef( QuestTemplateRef other )
	{
		id = other.id;
	}

	[JsonIgnore]
	public bool IsValid {
		get {
			return !string.IsNullOrEmpty (id) && QuestManager.QuestTemplates ().ContainsKey (id);
		}
	}
}
