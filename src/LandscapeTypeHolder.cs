using UnityEngine;

/// <summary>
/// Holder for the designer-set LandscapeTypeContext of a level's data root.
/// </summary>
public class LandscapeTypeHolder : MonoBehaviour
{
	public LandscapeTypeContext context;
}
