using UnityEngine;

/// <summary>
/// Marks a grid cell object with its designer-set CellContext.
/// </summary>
public class CellContextHolder : MonoBehaviour
{
	public CellContext context;
}
