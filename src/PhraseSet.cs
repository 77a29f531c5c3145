/*
 * Groups phrases under an id that DialogPhrases uses as its map key.
 */
using System;

[Serializable]
public class PhraseSet
{
	public string id;

	public Phrase[] phrases;
}
