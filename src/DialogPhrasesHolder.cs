/*
 * Component on the phrases prefab that holds the PhraseSets DialogPhrases loads.
 */
using UnityEngine;

public class DialogPhrasesHolder : MonoBehaviour
{
	public PhraseSet[] vocabulary;
}
