/*
 * Indexed set of IRailroadMovable objects with a count, a settable gap, and init and reset hooks.
 */
using UnityEngine;

public interface IRailroadMovableObjectsContainable
{
    int Count { get; }
    float ObjectGap { get; set; }
    IRailroadMovable this[int i] { get; }

	void OnInitAccomplished();
    void ResetMoveables();
}
