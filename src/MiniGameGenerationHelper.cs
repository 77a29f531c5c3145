/*
 * Turns per-level generation rules into lookup tables indexed by level and by tactical point kind:
 * one rule per kind per level ordered by a caller's comparison, a map from kind index to sorted
 * slot, and a fill percentage per slot drawn once from each rule's fillFrom..fillTo range. Kind
 * and index convert through the base-2 logarithm of the kind's value, so kinds act as single-bit
 * flags. GetValidLevel maps a requested level onto one of the levels that have rules.
 */
using System;

/// <summary>
/// Static helper class for parsing and adjusting tactical points generation rules.
/// </summary>
public static class MiniGameGenerationHelper
{
	#region Public members	
    public const int NotFoundLevel = -1;
	#endregion
	#region Public static methods
    /// <summary>
    /// Returns null for null rules and throws for an empty array. The last rule's level sizes the
    /// tables, so rules are expected in ascending level order, which also keeps validLevelsIndices
    /// sorted for GetValidLevel's binary search. For example, levels 0, 2 and 5 give
    /// totalLevelsCount 6, rows 1, 3 and 4 left null, and validLevelsIndices [0, 2, 5].
    /// </summary>
    public static MiniGameGenerationHelperOut FillStructuresByRules(MiniGameGenerationRule[] rules
                                                          , Comparison<TacticalPointGenerationRule> comparison)
    {
        if (rules == null)
        {
            return null;
        }

        MiniGameGenerationHelperOut output = new MiniGameGenerationHelperOut();

        var rulesCount = rules.Length;

        System.Collections.Generic.List<int> validLevelsIndices = new System.Collections.Generic.List<int>();
        int totalLevelsCount                                                = output.totalLevelsCount = rules[rulesCount - 1].level + 1;
        // Rows get one slot per enum member, so every GetIndex result must stay below this count.
        int tpKindsCount                                                    = Enum.GetValues(typeof(ETacticalPointKind)).Length;
        TacticalPointGenerationRule[][] tacticalPointRules                  = output.tacticalPointRules = new TacticalPointGenerationRule[totalLevelsCount][];
        int[][] tacticalPointRulesIndices                                   = output.tacticalPointRulesIndices = new int[totalLevelsCount][];
        int[][] generatedFillPercengate                                     = output.generatedFillPercengate = new int[totalLevelsCount][];

        for (int i = 0; i < rulesCount; ++i)
        {
            var curRule = rules[i];
            int level = curRule.level;
            // Only the first rule for a level is used; later rules for the same level are skipped.
            if (tacticalPointRules[level] != null)
            {
                continue;
            }

            var pointRulesPerLevel = tacticalPointRules[level] = new TacticalPointGenerationRule[tpKindsCount];
            int[] indices = tacticalPointRulesIndices[level] = new int[tpKindsCount];
            int[] generatedFillPercengate_level = generatedFillPercengate[level] = new int[tpKindsCount];
            validLevelsIndices.Add(level);

            var tacticalPointRule = curRule.tacticalPointRules;
            int count = tacticalPointRule == null ? 0 : tacticalPointRule.Length;
            
            for (int k = 0; k < count; ++k)
            {
                TacticalPointGenerationRule curTPRule = tacticalPointRule[k];
                int index2 = GetIndex(curTPRule.kind);
                // Only the first rule per kind is kept, stored as a new rule built from the
                // source.
                if (pointRulesPerLevel[index2] != null)
                {
                    continue;
                }
                
                pointRulesPerLevel[index2] = new TacticalPointGenerationRule(curTPRule);
            }

            for (int k = 0; k < tpKindsCount; ++k)
            {
                // Kinds without a rule get a rule built from the kind alone, so no slot is null
                // during sorting or filling.
                if (pointRulesPerLevel[k] == null)
                {
                    pointRulesPerLevel[k] = new TacticalPointGenerationRule(GetKind(k));
                }
            }

            // When the level lists no rules, the defaults stay in kind-index order.
            if (count > 0)
            {
                Array.Sort<TacticalPointGenerationRule>(pointRulesPerLevel, comparison);
            }

            for (int k = 0; k < tpKindsCount; ++k)
            {
                TacticalPointGenerationRule tacticalPointRulePerLevel = pointRulesPerLevel[k];

                // A fillTo of 0 or less leaves the percentage at 0. Equal bounds give that value
                // without drawing a random number.
                int fillto = tacticalPointRulePerLevel.fillTo;
                if (fillto > 0)
                {
                    int fillFrom = tacticalPointRulePerLevel.fillFrom;
                    if (fillto == fillFrom)
                    {
                        generatedFillPercengate_level[k] = fillto;
                    }
                    else
                    {
                        generatedFillPercengate_level[k] = GameRandom.random.Range(fillFrom, tacticalPointRulePerLevel.fillTo);
                    }
                }

                // Sorting breaks the link between slot and kind index, so indices records each
                // kind's slot. For example, if kind 4 (index 2) sorted to slot 0, indices[2] is 0.
                indices[GetIndex(tacticalPointRulePerLevel.kind)] = k;
            }
        }


        output.validLevelsIndices = validLevelsIndices.ToArray();
        output.validLevelsCount = validLevelsIndices.Count;

        return output;
    }

    
    /// <summary>
    /// path must name a prefab carrying MiniGameGenerationRulesHolder, because both are
    /// dereferenced without a check. A null context or empty rules give null.
    /// </summary>
    public static MiniGameGenerationHelperOut LoadRulesAndFillStructures(string path
                                                                         , System.Comparison<TacticalPointGenerationRule> comparison)
    {
        var miniGameRulesHolder = Preloader.LoadPrefab(path, string.Empty, true).GetComponent<MiniGameGenerationRulesHolder>();
        var context = miniGameRulesHolder.context;


        MiniGameGenerationRule[] rules = null;
        if (context != null)
        {
            var miniGameRules = context.miniGameRules;
            rules = miniGameRules;
            if (miniGameRules != null && rules.Length > 0)
            {
                return FillStructuresByRules(rules, comparison);
            }
        }

        return null;
    }

    /// <summary>
    /// Takes the log base 2 of the flag value, e.g. 8 gives 3. FromIndexToTPKind and GetKind invert
    /// it with 1 &lt;&lt; index.
    /// </summary>
    public static int ToIndex(this ETacticalPointKind kind)
    {
        return (int)UnityEngine.Mathf.Log((int)kind, 2);
    }

    public static ETacticalPointKind FromIndexToTPKind(int index)
    {
        return (ETacticalPointKind)(1 << index);
    }

	/// <summary>
	/// Ignores its argument and returns the number of enum names minus one.
	/// </summary>
	public static int Count(this ETacticalPointKind enumeration)
	{
		return Enum.GetNames(typeof(ETacticalPointKind)).Length - 1;
    }

    public static int GetIndex(ETacticalPointKind kind)
    {
        return (int)UnityEngine.Mathf.Log((int)kind, 2);
    }

    public static ETacticalPointKind GetKind(int index)
    {
        return (ETacticalPointKind)(1 << index);
    }

    /// <summary>
    /// Returns -1 for a level with no rules; a level outside the table throws.
    /// </summary>
    public static int GetIndex(int[][] indices, int level, ETacticalPointKind kind)
    {
        int[] eps = indices[level];
        if (eps == null)
        {
            return -1;
        }

        return eps[GetIndex(kind)];
    }

    /// <summary>
    /// Keeps requestedLevel when it is in range and listed. Otherwise, unless kind is Exact or
    /// there are no valid levels, a request below the lowest or above the highest valid level
    /// clamps to that end, and a request in between picks a neighbour according to kind.
    /// </summary>
    public static int GetValidLevel(int totalLevelsCount, int[] validLevelsIndices, int requestedLevel, ELevelSelectionKind kind)
    {
        int level = (requestedLevel < totalLevelsCount) && (requestedLevel >= 0) && (Array.BinarySearch(validLevelsIndices, requestedLevel) >= 0) ? requestedLevel : NotFoundLevel;
        int count = validLevelsIndices == null ? 0 : validLevelsIndices.Length;


        if ((level == NotFoundLevel) && (kind != ELevelSelectionKind.Exact) && (count > 0))
        {
            int lwrLevel = validLevelsIndices[0];
            int uppLevel = validLevelsIndices[count - 1];

            if (requestedLevel < lwrLevel)
            {
                return lwrLevel;
            }
            else if (requestedLevel > uppLevel)
            {
                return uppLevel;
            }
            else
            {
                int lowerLevel = lwrLevel, nextLevel = uppLevel;
                // The scan leaves lowerLevel as the largest valid level not above the request and
                // nextLevel as the first valid level above it. For example, valid [0, 2, 5] and
                // request 3 give 2 and 5; ToNearest compares 1 with 2 and keeps 2, and a tie also
                // keeps the lower level.
                for (int i = 0, max = validLevelsIndices.Length; i < max; ++i)
                {
                    int curLevel = validLevelsIndices[i];
                    if (requestedLevel >= curLevel)
                    {
                        lowerLevel = curLevel;
                    }
                    else if (requestedLevel <= curLevel)
                    {
                        nextLevel = curLevel;
                        break;
                    }
                }

                switch (kind)
                {
                    case ELevelSelectionKind.ToLower:
                        level = lowerLevel;
                        break;

                    case ELevelSelectionKind.ToHigher:
                        level = nextLevel;
                        break;

                    case ELevelSelectionKind.ToNearest:
                        level = lowerLevel;
                        if ((requestedLevel - lowerLevel) > (nextLevel - requestedLevel))
                        {
                            level = nextLevel;
                        }
                        break;

                    // Any other kind value leaves level at NotFoundLevel.
                    default:
                        break;
                }
            }
        }

        return level;
    }
	#endregion
}
