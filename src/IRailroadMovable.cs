/*
 * Object moving along the railroad, joining course, direction, movement and position contracts
 * with a length, a head object and movement data.
 */
using UnityEngine;

public interface IRailroadMovable : ICoursable, IDirectionProvider, IMovable, IPositionProvider
{
    float Length { get; } 
    IRailroadMovable MovableHead { get; set; }
    RailroadMovementData Data { get; set; }

    /// <summary>
    /// Direction and offset are passed by ref, so the call can change the caller's values.
    /// </summary>
    void ApplyMovement(ref Vector3 direction, ref Vector3 offset, bool init = false);
    void ResetMoveable();
}
