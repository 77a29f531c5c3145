/*
 * Serializable holder binding the generic base holder to the debug-flags context type.
 */
using System;

[Serializable]
public class SpecialModifiersDebugFlagsHolder : BaseSpecialModifiersContextHolder<SpecialModifiersDebugFlagsContext>
{
}
