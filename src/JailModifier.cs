/*
 * Save form of a jail: its stored update date and its prisoners' modifiers. The copy constructor
 * builds a new list but shares the same PrisonerModifier objects with the source.
 */
using System;
using System.Collections.Generic;

public class JailModifier
{
    public DateTime lastUpdateDate;
    public System.Collections.Generic.List<PrisonerModifier> PrisonerModifierList;

    public JailModifier()
    {
    }

    public JailModifier(JailModifier old)
    {
        this.lastUpdateDate = old.lastUpdateDate;
        PrisonerModifierList = new List<PrisonerModifier>();
        foreach (PrisonerModifier item in old.PrisonerModifierList)
        {
            PrisonerModifierList.Add(item);
        }
    }
}
