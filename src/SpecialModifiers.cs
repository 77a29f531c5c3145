/*
 * Binds the shared context loader to the general special modifiers prefab.
 */
using UnityEngine;

public class SpecialModifiers : BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>
{
	protected override string DbPath { get { return "Database/System/SpecialModifiersStorage"; } }
}
