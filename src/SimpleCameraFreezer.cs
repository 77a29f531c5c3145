/*
 * Keeps the object at a fixed offset from the main camera, taken in Start, so it follows every
 * camera move.
 */
using UnityEngine;

public class SimpleCameraFreezer : MonoBehaviour
{
    private Transform _transform;

    private Vector3 _diff;
    
	void Start()
	{
        _transform = transform;
        _diff = Camera.main.transform.position - _transform.position;
	}
	
	void Update()
	{
        _transform.position = Camera.main.transform.position - _diff;
	}
}
