using System.Collections.Generic;
using UnityEngine;

public static class DialogPhrases
{
	private const string dialogPhrasesPrefab = "Database/System/DialogSystem/DialogPhrases";

	private static readonly Dictionary<string, List<Phrase>> _phraseMap;

	/// <summary>
	/// Built once on first use from the DialogPhrases prefab; if the prefab or its holder component
	/// is missing, the map stays empty and every lookup returns an empty string.
	/// </summary>
	static DialogPhrases()
	{
		_phraseMap = new Dictionary<string, List<Phrase>>();
		GameObject gameObject = Preloader.LoadGameObject("Database/System/DialogSystem/DialogPhrases", false);
		if (gameObject == null)
		{
			Debug.LogError("Can't load prefab: Database/System/DialogSystem/DialogPhrases");
			return;
		}
		DialogPhrasesHolder component = gameObject.GetComponent<DialogPhrasesHolder>();
		if (component == null)
		{
			Debug.LogError("Invalid prefab: Database/System/DialogSystem/DialogPhrases");
			return;
		}
		PhraseSet[] array = component.vocabulary;
		foreach (PhraseSet phraseSet in array)
		{
			// Sets sharing an id are merged into one list, so duplicate ids pool their phrases
			// instead of throwing.
			if (!_phraseMap.ContainsKey(phraseSet.id))
			{
				_phraseMap.Add(phraseSet.id, new List<Phrase>());
			}
			Phrase[] array2 = phraseSet.phrases;
			foreach (Phrase phrase in array2)
			{
				// Phrases are copied so later edits to the prefab data do not change the loaded
				// lists.
				_phraseMap[phraseSet.id].Add(new Phrase(phrase));
			}
		}
	}

	/// <summary>
	/// Weighted pick: weights are normalized by their sum, so they need not add to 1. With weights
	/// 1 and 3 and a roll of 0.5, the first step leaves 0.25, the second leaves -0.5, so the second
	/// phrase is chosen.
	/// </summary>
	public static string Phrase(string id)
	{
		if (!_phraseMap.ContainsKey(id) || _phraseMap[id].Count == 0)
		{
			return string.Empty;
		}
		List<Phrase> list = _phraseMap[id];
		float num = 0f;
		int i = 0;
		for (int count = list.Count; i < count; i++)
		{
			num += list[i].probability;
		}
		float num2 = Game.random.Value;
		Phrase phrase = null;
		foreach (Phrase item in list)
		{
			num2 -= item.probability / num;
			if (num2 <= 0f)
			{
				phrase = item;
				break;
			}
		}
		// Reached when all weights are zero (division gives NaN) or rounding leaves the roll just
		// above zero.
		if (phrase == null)
		{
			return string.Empty;
		}
		return phrase.text;
	}

	public static string LocalizedPhrase(string id)
	{
		return Phrase(id).Localize(ELCategory.DialogPhrases);
	}

	/// <summary>
	/// Every known id is tried as a "[id]" token; each occurrence of one id gets the same randomly
	/// picked phrase.
	/// </summary>
	public static string ApplyPhrases(string text)
	{
		string text2 = text;
		foreach (KeyValuePair<string, List<Phrase>> item in _phraseMap)
		{
			text2 = text2.Replace("[" + item.Key + "]", LocalizedPhrase(item.Key));
		}
		return text2;
	}
}
