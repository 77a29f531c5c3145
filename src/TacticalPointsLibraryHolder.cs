/*
 * A component that attaches the library context to a prefab, where TacticalPointsLibrary reads it.
 */
using UnityEngine;

public class TacticalPointsLibraryHolder : MonoBehaviour
{
	public TacticalPointsLibraryContext libraryContext;
}
