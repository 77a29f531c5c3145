/*
 * Reports a speed and a base acceleration as floats.
 */
using UnityEngine;

public interface ISpeedProvider
{
    float Speed { get; }
    float AccelerationBase { get; }
}
