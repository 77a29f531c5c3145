/*
 * Slides the object along a line between a point maxDistanceBackwards behind its start and a point
 * maxDistanceForward ahead of it. The mouse's distance from the screen's horizontal centre steers
 * it, and nothing moves while the main menu logo shows.
 */
using UnityEngine;

public class SimpleCameraMover : MonoBehaviour
{
    public Vector3 direction;
    public float defaultOffset;
    public float movementSpeed;

    public float maxDistanceForward;
    public float maxDistanceBackwards;

    private Transform _transform;

    private Vector3 _direction;

    private Vector3 _rearPoint;
    private Vector3 _frontPoint;

    private float _curRelativePos;
    
	void Start()
	{
        _transform = transform;

        _direction = direction.normalized;

        Vector3 position = _transform.position;
        _frontPoint = position + _direction * maxDistanceForward;
        _rearPoint = position + _direction * maxDistanceBackwards * -1;

        // The starting fraction along the line; with forward 10, backwards 5 and defaultOffset 0
        // it is 10/15, about 0.67, which lies five units ahead of the start.
        _curRelativePos = (((_frontPoint - position).magnitude + defaultOffset) / ((_frontPoint - _rearPoint).magnitude));
	}
	
	void Update()
	{
        if(MainMenuScene.IsLogoVisible)
        {
            return;
        }

        int width = Screen.width;
        float halfWidth = width * .5f;

        Vector3 mousePos = Input.mousePosition;
        // Gives -1 at the left edge, 0 at the centre and 1 at the right edge; for example, mouse x
        // 960 on a 1280-wide screen gives 0.5.
        float direction = (mousePos.x - halfWidth) / halfWidth;


        // Clamped so the object never leaves the segment.
        _curRelativePos = Mathf.Clamp01(_curRelativePos + direction * movementSpeed * GameTime.time.DeltaTime);
        _transform.position = Vector3.Lerp(_rearPoint, _frontPoint, _curRelativePos);
	}
}
