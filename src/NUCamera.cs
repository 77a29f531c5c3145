/*
 * Keeps the attached camera's orthographic size equal to the Y position of the assigned canvas,
 * checked every frame, including in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class NUCamera : MonoBehaviour
{
    public Canvas canvasRoot;
    private Camera _camera;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    private void Update()
    {
        if( canvasRoot != null )
        {
            if( MathHelper.AreFloatsNotEqual( _camera.orthographicSize, canvasRoot.transform.position.y ) )
            {
                _camera.orthographicSize = canvasRoot.transform.position.y;
            }
        }   
    }
}
