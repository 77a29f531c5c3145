/*
 * Holds a reference transform; its per-frame Update does nothing.
 */
using UnityEngine;

public class ShadowRoation : MonoBehaviour {

    public Transform RefObject;

    private void Update()
    {
    }
}
