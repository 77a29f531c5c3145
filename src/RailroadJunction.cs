/*
 * Two flags for a junction: whether it is enabled and whether left is selected.
 */
using UnityEngine;

public class RailroadJunction
{
    public bool enable;
    public bool isSelectedTurnLeft;
}
