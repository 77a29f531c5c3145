/*
 * Exposes a direction that can be both read and set.
 */
using UnityEngine;

public interface IExplorable
{
    Vector3 Direction { get; set; }
}
