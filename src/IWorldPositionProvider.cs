/*
 * Converts a 2D local position to a 3D world position.
 */
using UnityEngine;

public interface IWorldPositionProvider
{
    Vector3 WorldPos(Vector2 localPos);
}
