/*
 * Builds one NodeSearchProperties per ESkillKind value and fills the entries for skills listed in
 * the priority config. Each listed skill gets its search kind, slot mask, flat priority array and
 * a kind mask derived from the positive priorities.
 */
using System;
using UnityEngine;

public static class TacticalPointHelper
{
    public static NodeSearchProperties[] GenerateNodeSearchProperitesForSkills(SkillTacticalPointPriorities[] skillsTacticalPointsPriorities)
    {
        NodeSearchProperties[] skillsProps = null;

        // A null or empty config returns null, not default entries.
        if (skillsTacticalPointsPriorities != null && skillsTacticalPointsPriorities.Length > 0)
        {
            skillsProps = GenerateNodeSearchPropertiesArray();
            
            foreach (var skillAndTPPriorities in skillsTacticalPointsPriorities)
            {
                if (skillAndTPPriorities == null)
                {
                    continue;
                }
                
                skillAndTPPriorities.Init();
                
                // skillKind is used directly as the array index, so its value must be below the
                // number of ESkillKind values. A repeated skill overwrites the earlier entry's
                // fields.
                int index = (int) skillAndTPPriorities.skillKind;
                var skillProps = skillsProps[index];
                
                var pointsKindsPriorities = skillProps.pointsKindsPriorities = skillAndTPPriorities.GetPriorities();
                skillProps.searchKind                    = skillAndTPPriorities.searchKind;
                skillProps.slotKindMask                  = (int) skillAndTPPriorities.slotKind;
                skillProps.excludeDestinationCenterFromPath = true;
                skillProps.includeSelfOccupied           = true;
                
                // When a skill's config has no pairs, its priorities are null and kindMask keeps
                // its default.
                if (pointsKindsPriorities != null && pointsKindsPriorities.Length > 0)
                {
                    skillProps.kindMask = 0;
                    for (int i = 0, n = pointsKindsPriorities.Length; i < n; i++)
                    {
                        var kindPriority = pointsKindsPriorities[i];
                        // Bit i is set when the priority at index i is positive. Since i is the
                        // kind's bit position, the mask reuses the kind flags: priorities 5 at
                        // index 0 and 1 at index 3, with 0 at index 2, give 0b1001 = 9.
                        skillProps.kindMask |= kindPriority > 0 ? (1 << (i & 31)) : 0;
                    }
                }
            }
        }

        return skillsProps;
    }

    /// <summary>
    /// Every skill gets a default entry, so skills missing from the config still have properties.
    /// </summary>
    public static NodeSearchProperties[] GenerateNodeSearchPropertiesArray()
    {
        int skillValuesCount = Enum.GetValues(typeof (ESkillKind)).Length;
        var skillNodesProps = new NodeSearchProperties[skillValuesCount];
        for (int i = 0; i < skillValuesCount; i++)
        {
            skillNodesProps[i] = new NodeSearchProperties();
        }

        return skillNodesProps;
    }
}
