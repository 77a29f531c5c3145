/*
 * Gives the shared generic base the database path string for GUI special-modifier storage.
 */
using UnityEngine;

public class SpecialModifiersGUI : BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>
{
    protected override string DbPath
    {
        get { return "Database/System/SpecialModifiersGUIStorage"; }
    }
}
