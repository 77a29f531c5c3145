/*
 * Relays two method calls, PistonOutLeft and PistonOutRight, to matching events; with no
 * subscribers the calls do nothing.
 */
using System;
using UnityEngine;

public class LocomotiveAnimationListener : MonoBehaviour
{
    public event Action OnLeftPistonOut;
    public event Action OnRightPistonOut;

    public void PistonOutLeft()
    {
        if(OnLeftPistonOut != null)
        {
            OnLeftPistonOut();
        }
    }

    public void PistonOutRight()
    {
        if (OnRightPistonOut != null)
        {
            OnRightPistonOut();
        }
    }
}
