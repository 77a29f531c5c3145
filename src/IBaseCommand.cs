/*
 * Minimal command contract with one parameterless Execute; IButtonCommand and IActionPanelCommand
 * extend it.
 */
using UnityEngine;

public interface IBaseCommand
{
    void Execute();
}
