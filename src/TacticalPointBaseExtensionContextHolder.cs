/*
 * Base for extension context holders; GetContext returns null unless a subclass overrides it.
 */
using UnityEngine;

public class TacticalPointBaseExtensionContextHolder : MonoBehaviour 
{
	public virtual TacticalPointBaseExtensionContext GetContext()
	{
		return null;
	}
}
