using UnityEngine;

/// <summary>
/// An empty marker component.
/// </summary>
public class TestMarker : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
