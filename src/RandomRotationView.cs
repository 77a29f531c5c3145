/*
 * Spins an object slowly at random per-axis rates chosen at start, with a switch to pause the
 * spin.
 */
using System;
using UnityEngine;

public class RandomRotationView : MonoBehaviour 
{
	private UnityEngine.Transform _cachedTransform;

	private UnityEngine.Vector3 _rotationAngleVector;
	
	private const float Angle = 5.0f;

	protected void Start ()
	{
		// Start forces rotation on, so an EnableRotation(false) made before Start is overwritten.
		this._isEnabled = true;
		this._cachedTransform = base.transform;

		// Each axis gets between -5 and 5 degrees per second, scaled by frame time in Update.
		this._rotationAngleVector = new Vector3( UnityEngine.Random.Range( - Angle, Angle ),
		                                        UnityEngine.Random.Range( - Angle, Angle ), 
		                                        UnityEngine.Random.Range( - Angle, Angle ) );
	}

	private void Update()
	{
		if ( this._isEnabled )
		{
			this._cachedTransform.Rotate( this._rotationAngleVector * Time.deltaTime );
		}
	}

	private bool _isEnabled;

	public void EnableRotation( bool isEnabled )
	{
		this._isEnabled = isEnabled;
	}
}
