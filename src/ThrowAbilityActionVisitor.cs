/*
 * Obsolete ability action visitor that adds nothing to the base ability behaviour.
 */
using System;

[Obsolete]
public class ThrowAbilityActionVisitor : BaseAbilityActionVisitor
{
}
