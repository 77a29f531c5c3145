/*
 * Throwable item that is also tradeable and stackable; it can be locked, and Throw takes time
 * step, position, direction and attack mask.
 */
using UnityEngine;

public interface IThrowable : ITradeable, IItemable, IStackable
{
    float MaxSpeed { get; set; }
    float MaxDistance { get; }
    float Radius { get; }

    bool IsLocked { get; }

    void Lock(bool state);
    float Throw(float dt, Vector3 position, Vector3 direction, int attackMask);
}
