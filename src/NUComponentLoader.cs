/*
 * Replaces its own placeholder object with an instance of loadComponent in the same parent and
 * sibling slot, then runs loaders nested in the instance whose objects are active.
 */
using UnityEngine;

public class NUComponentLoader : MonoBehaviour
{
	public NUBaseComponent loadComponent;

	/// <summary>
	/// Stops a loader from instantiating twice when both Awake and a parent's loop reach it.
	/// </summary>
	private bool _isLoaded = false;
	
	private void Awake()
	{
		Load();
	}
	
	public void Load() {
		if (!_isLoaded && loadComponent != null) {
			var obj = Instantiate(loadComponent);
			if(obj!=null){
				_isLoaded = true;
				obj.transform.SetParent(transform.parent, false);
				obj.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex());
				obj.name = loadComponent.name;
				// Destroy is deferred to the end of the frame, so the loop below still runs.
				Destroy(gameObject);
				var loaders = obj.GetComponentsInChildren<NUComponentLoader>(true);
				foreach(var loader in loaders) {
					if (loader.gameObject.activeSelf) {
						loader.Load();
					}
				}
			}
		}
	}

}
