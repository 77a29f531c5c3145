/*
 * Serves random dialog phrases by id. The static constructor reads every PhraseSet from a prefab
 * once into a map of copied phrases. Phrase picks one by weight, LocalizedPhrase localizes it, and
 * ApplyPhrases fills "[id]" placeholders in text.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DialogPhrases
{
	private const string dialogPhrasesPrefab = "Database/System/DialogSystem/DialogPhrases";

	private static readonly Dictionary<string, List<Phrase>> _phraseMap;

	static DialogPhrases()
	{
		_phraseMap = new Dictionary<string, List<Phrase>>();
		GameObject prefab = Preloader.LoadGameObject(dialogPhrasesPrefab, false);
		// On a failed load the map stays empty, so every later lookup returns an empty string.
		if (prefab == null)
		{
			Debug.LogError("Can't load prefab: Database/System/DialogSystem/DialogPhrases");
			return;
		}
		DialogPhrasesHolder holder = prefab.GetComponent<DialogPhrasesHolder>();
		if (holder == null)
		{
			Debug.LogError("Invalid prefab: Database/System/DialogSystem/DialogPhrases");
			return;
		}
		foreach (PhraseSet phraseSet in holder.vocabulary)
		{
			// Sets that share an id are merged into one list.
			if (!_phraseMap.ContainsKey(phraseSet.id))
			{
				_phraseMap.Add(phraseSet.id, new List<Phrase>());
			}
			foreach (Phrase phrase in phraseSet.phrases)
			{
				_phraseMap[phraseSet.id].Add(new Phrase(phrase));
			}
		}
	}

	public static string Phrase(string id)
	{
		if (!_phraseMap.ContainsKey(id) || _phraseMap[id].Count == 0)
		{
			return string.Empty;
		}
		List<Phrase> phrases = _phraseMap[id];
		// Weights are divided by their total, so they need not sum to 1. For example, weights 0.2
		// and 0.6 become 0.25 and 0.75, and a roll of 0.3 passes the first (0.05 left) and lands
		// on the second.
		float totalProbability = 0f;
		int i = 0;
		for (int count = phrases.Count; i < count; i++)
		{
			totalProbability += phrases[i].probability;
		}
		float roll = Game.random.Value;
		Phrase phrase = null;
		foreach (Phrase item in phrases)
		{
			roll -= item.probability / totalProbability;
			if (roll <= 0f)
			{
				phrase = item;
				break;
			}
		}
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

	public static string ApplyPhrases(string text)
	{
		string result = text;
		foreach (KeyValuePair<string, List<Phrase>> item in _phraseMap)
		{
			// Every occurrence of one placeholder gets the same phrase, and a phrase is picked for
			// each id.
			result = result.Replace("[" + item.Key + "]", LocalizedPhrase(item.Key));
		}
		return result;
	}
}
