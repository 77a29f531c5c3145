/*
 * Copies rotationSpeed into the Animator's playback speed every frame, so changes made at run time
 * take effect at once; without an Animator it does nothing.
 */
using UnityEngine;

public class MillRotationController : MonoBehaviour
{
    private Animator _animator;

    public float rotationSpeed = 1.0f;
    
    public void Start()
    {
        _animator = transform.GetComponent<Animator>();
    }
    
    public void Update()
    {
        if(_animator != null)
        {
            _animator.speed = rotationSpeed;
        }
    }
}
