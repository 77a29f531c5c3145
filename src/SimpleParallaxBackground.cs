/*
 * Shifts the object on x and z against the mouse's horizontal offset from screen centre, while
 * keeping it within maxOffsetX and maxOffsetZ of its start.
 */
using UnityEngine;

public class SimpleParallaxBackground : MonoBehaviour
{
    private const float XMovementMultiplier = 1.0f;
    private const float ZMovementMultiplier = 1.0f;

    public float xMovementSpeed = 0;
    public float zMovementSpeed = 0;

    public float maxOffsetX = 100;
    public float maxOffsetZ = 100;

    private Transform _transform;

    private Vector3 _initialPosition;

	void Start()
	{
        _transform = transform;
        _initialPosition = _transform.position;
    }

    void Update()
    {
        int width = Screen.width;
        float halfWidth = width * .5f;

        Vector3 mousePos = Input.mousePosition;
        // Runs from -1 at the left edge to 1 at the right.
        float offset = (mousePos.x - halfWidth) / halfWidth;

        Vector3 currentPosition = _transform.position;
        Vector3 prevPositoin = currentPosition;
        float deltaX = Time.deltaTime;
        
        // Moves opposite the mouse; for example, speed 10, the mouse at the right edge and dt
        // 0.016 lower x by 0.16.
        currentPosition.x += xMovementSpeed * offset * deltaX * -1 * XMovementMultiplier;
        currentPosition.z += zMovementSpeed * offset * deltaX * -1 * ZMovementMultiplier;

        // An axis that would pass its limit keeps last frame's value instead of clamping, so it
        // stops just short of the limit; y never changes.
        _transform.position = new Vector3(Mathf.Abs(_initialPosition.x - currentPosition.x) > maxOffsetX ? prevPositoin.x : currentPosition.x, 
                                          prevPositoin.y, 
                                          Mathf.Abs(_initialPosition.z - currentPosition.z) > maxOffsetZ ? prevPositoin.z : currentPosition.z);
    }
}
