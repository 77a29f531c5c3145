/*
 * Gently tilts the object back and forth around its current heading. After nine clicks it stops
 * tilting and plays its Animation once.
 */
using UnityEngine;

public class Floater : MonoBehaviour
{
    public float frequency = 1f;
    public float xFactor = 3f;
    public float zFactor = 2f;

    private bool isDrowned;
    private int clicks;
    public GameObject dwornPoint;

    private const int ExpectedClick = 9;

    private Animation _amim;
    private bool _isPlayed;

    //Monobehaviour Methods
    void Start()
    {
        _amim = GetComponent<Animation>();
        _isPlayed = false;
    }

    void Update()
    {
        if (!isDrowned)
        {
            // xFactor and zFactor are tilt amplitudes in degrees. With the defaults and frequency
            // 1, at time 0 the pitch is 0 and the roll is 2; at about 1.57 seconds the pitch is 3
            // and the roll is near 0.
            float newX = xFactor*Mathf.Sin(frequency*Time.time);
            float newZ = zFactor*Mathf.Cos(frequency*Time.time);
            Vector3 newDirection = Quaternion.Euler(newX, transform.rotation.eulerAngles.y, newZ)*Vector3.forward;

            // Skips the assignment when the new direction is almost the same as the current one.
            if (Vector3.Dot(newDirection, transform.forward) < 0.999999f)
            {
                transform.forward = newDirection;
            }
        }
        else
        {
            if (_amim != null && !_isPlayed)
            {
                _amim.Play();
                _isPlayed = true;
            }
        }
    }

    void OnMouseDown()
    {
        clicks++;
        // Equality means only the ninth click sets the flag; later clicks change nothing.
        if (clicks == ExpectedClick)
        {
            isDrowned = true;
        }
    }
}
