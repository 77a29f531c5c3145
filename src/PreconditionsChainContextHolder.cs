using UnityEngine;

/// <summary>
/// Holder for the designer-set PreconditionsChainContext.
/// </summary>
public class PreconditionsChainContextHolder : MonoBehaviour
{
	public PreconditionsChainContext context;
}
