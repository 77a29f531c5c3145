/*
 * Anything that reports a position as a Vector3; several interfaces here extend it.
 */
using UnityEngine;

public interface IPositionProvider
{
    Vector3 Position { get; }
}
