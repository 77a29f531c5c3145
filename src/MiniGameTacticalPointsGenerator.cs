/*
 * Loads per-level tactical point generation rules once, in the constructor, and then draws
 * tactical point URIs for a level. A random value is matched against running sums of per-kind
 * probabilities, the chosen kind's remaining amount is lowered, and a URI of that kind is
 * requested from Library. The tables are built the same way as MiniGameGenerationHelper's, with
 * rules sorted by descending probability and per-level probability and amount totals kept beside
 * them. Draws use up the stored amounts, so results depend on earlier calls. Optional probability
 * overrides are applied per call to a scratch copy of the level's rules.
 */
using System;
using UnityEngine;

/// <summary>
/// Helper class for parsing and generating tactical points URIs generation rules per once defined level.
/// Should be resetted for new deserialized data while usage. How to do it see in corresponding Editor script.
/// </summary>
public class MiniGameTacticalPointsGenerator 
{
	#region Private constants
	/// <summary>
	/// Scales the per-level sum of integer rule probabilities into a fraction, e.g. 30 + 50 becomes
	/// 0.8.
	/// </summary>
	private const float LowerBound = 0.01f;
	private const float HigherBound = 1.0f;
	#endregion
	#region Public constants
    public const string DefaultTpToGenerate = @"Database/System/TacticalPoints/Model/ShootingPointContext";
    public const int NotFoundLevel = -1;
    /// <summary>
    /// Marks an entry in a probability override array whose kind is instead rescaled from
    /// probabilityRest.
    /// </summary>
    public const int NoChangeForProbability = -1;
	#endregion
	#region Private members
    private ELevelSelectionKind _levelSelectionKind;
    private ITacticalPointsProvider _library;
    private readonly TacticalPointGenerationRule[][] _tacticalPointRules;
    private readonly TacticalPointGenerationRule[][] _tacticalPointRulesWorking;
    /// <summary>
    /// Scratch rules, one per kind, overwritten by each GenerateURI call that passes overrides.
    /// </summary>
    private readonly TacticalPointGenerationRule[] _tacticalPointTempRules;
    private readonly int[][] _tacticalPointRulesIndices;
    /// <summary>
    /// Per level, these hold the probability sum as a fraction and the number of points that can
    /// still be drawn. Levels without rules stay at 0.
    /// </summary>
    private readonly float[] _probabilityPerLevel;
    private readonly int[] _amountPerLevel;
    private readonly int _validLevelsCount;
    private readonly int _totalLevelsCount;
    private readonly int[] _validLevelsIndices;
	#endregion	
	#region Properties
	/// <summary>
    /// Resets a library to a new one, when necessary.
    /// Better use from non-responsive thread or at the initial time (to avoid memory access races).
    /// </summary>
	public ITacticalPointsProvider Library 
	{
		get 
		{ 
           return _library; 
		}
        set
        {
            _library = value;
        }
	}
    /// <summary>
    /// Only GenerateURIWithDefaultLevelMatching reads this; the other entry points take a kind
    /// argument.
    /// </summary>
    public ELevelSelectionKind LevelSelectionKind
    {
        get 
        { 
            return _levelSelectionKind; 
        }
        set 
        { 
            _levelSelectionKind = value; 
        }
    }
	/// <summary>
	/// Null when no rules were loaded. It is ascending only if the rules asset lists levels in
	/// ascending order, which GetValidLevel's binary search needs.
	/// </summary>
	public int[] ValidLevelsIndices { 
		get 
		{ 
            return _validLevelsIndices;
		}
	}
    
	public int ValidLevelsCount {
		get
		{
            return _validLevelsCount;
		}
	}

	public int TotalLevelsCount {
		get
		{
            return _totalLevelsCount;
		}
	}
	#endregion
	#region Constructors
    /// <summary>
    /// Library must be set, here or through the property, before a draw succeeds, since a hit calls
    /// it without a null check.
    /// </summary>
    public MiniGameTacticalPointsGenerator(string path
                                   , ITacticalPointsProvider library
                                   , ELevelSelectionKind kind = ELevelSelectionKind.Exact) : this(path, kind)
	{
		_library = library;
	}

	public MiniGameTacticalPointsGenerator(string path
                                           , ELevelSelectionKind kind = ELevelSelectionKind.Exact)
    {
        _levelSelectionKind = kind;
        // path must name a prefab carrying MiniGameGenerationRulesHolder, because both results are
        // dereferenced without a check.
        var miniGameRulesHolder = Preloader.LoadPrefab(path, string.Empty, true).GetComponent<MiniGameGenerationRulesHolder>();
        var context = miniGameRulesHolder.context;


        MiniGameGenerationRule[] rules = null;
        // With a null context or no rules, every table stays null and the counts stay 0.
        // GetValidLevel then returns NotFoundLevel, and the level-matching entry points answer
        // with the default URI or null.
        if (context != null)
        {
            var miniGameRules = context.miniGameRules;
            rules = miniGameRules;
            if (miniGameRules != null && rules.Length > 0)
            {
                var rulesCount = rules.Length;
                System.Collections.Generic.List<int> validLevelsIndices                 = new System.Collections.Generic.List<int>();
                // The last rule's level sizes the tables, so rules are expected in ascending level
                // order. For example, levels 0, 2 and 5 give six rows, with rows 1, 3 and 4 left
                // null.
                int totalLevelsCount                                                    = _totalLevelsCount = rules[rulesCount - 1].level + 1;
                int tpKindsCount                                                        = Enum.GetValues(typeof(ETacticalPointKind)).Length;
                _tacticalPointRules                                                     = new TacticalPointGenerationRule[totalLevelsCount][];
                _tacticalPointRulesWorking                                              = new TacticalPointGenerationRule[totalLevelsCount][];
                _tacticalPointRulesIndices                                              = new int[totalLevelsCount][];
                _tacticalPointTempRules                                                 = new TacticalPointGenerationRule[tpKindsCount];
                for (int i = 0; i < tpKindsCount; ++i)
                {
                    _tacticalPointTempRules[i] = new TacticalPointGenerationRule();
                }
                _probabilityPerLevel                                                    = new float[totalLevelsCount];
                _amountPerLevel                                                         = new int[totalLevelsCount];

                for (int i = 0; i < rulesCount; ++i)
                {
                    var curRule = rules[i];
                    int level = curRule.level;
                    // Only the first rule for a level is used; later rules for the same level are
                    // skipped.
                    if (_tacticalPointRules[level] != null)
                    {
                        continue;
                    }

                    var pointRulesPerLevel = _tacticalPointRules[level]         = new TacticalPointGenerationRule[tpKindsCount];
                    _tacticalPointRulesWorking[level]                           = new TacticalPointGenerationRule[tpKindsCount];
                    int[] indices                                               = _tacticalPointRulesIndices[level] = new int[tpKindsCount];
                    validLevelsIndices.Add(level);

                    var tacticalPointRule                                       = curRule.tacticalPointRules;
                    int count                                                   = tacticalPointRule == null ? 0 : tacticalPointRule.Length;
                    float probabilitySum                                        = 0.0f;
                    int availablePerLvl                                         = 0;

                    for (int k = 0; k < count; ++k)
                    {
                        TacticalPointGenerationRule curTPRule = tacticalPointRule[k];
                        int index2 = GetIndex(curTPRule.kind);
                        // Only the first rule per kind is kept and counted, so duplicates add
                        // nothing to the amount or probability sums.
                        if (pointRulesPerLevel[index2] != null)
                        {
                            continue;
                        }

                        pointRulesPerLevel[index2] = new TacticalPointGenerationRule(curTPRule);
                        availablePerLvl += curTPRule.maximumAmount;
                        probabilitySum += curTPRule.probability;
                    }

                    _probabilityPerLevel[level] = probabilitySum * LowerBound;
                    _amountPerLevel[level] = availablePerLvl;

                    for (int k = 0; k < tpKindsCount; ++k)
                    {
                        if (pointRulesPerLevel[k] == null)
                        {
                            // Kinds without a rule get a rule built from the kind alone, so every
                            // slot is filled before sorting; these rules are not counted in the
                            // sums above.
                            pointRulesPerLevel[k] = new TacticalPointGenerationRule(GetKind(k));
                        }
                    }

                    if (count > 0)
                    {
					    // Orders slots by descending integer probability, which is also the order
					    // GenerateURI walks when drawing.
					    Array.Sort<TacticalPointGenerationRule>(pointRulesPerLevel, CompareTPGenerationRules);
                    }

                    // Each positive-probability rule's gap becomes its own gap plus the
                    // probabilityF of earlier positive slots, clamped to [0, 1]. For example,
                    // probabilityF values 0.5, 0.3 and 0.2 with zero starting gaps give gaps 0,
                    // 0.5 and 0.8.
                    float accumulatedSumForGap = 0.0f;
                    for (int k = 0; k < tpKindsCount; ++k)
                    {
                        TacticalPointGenerationRule tacticalPointRulePerLevel = pointRulesPerLevel[k];
                        float tpProbabilityF = tacticalPointRulePerLevel.probabilityF;
                        if (tpProbabilityF > 0.0f)
                        {
                            tacticalPointRulePerLevel.probabilityGapF = Mathf.Clamp01(tacticalPointRulePerLevel.probabilityGapF + accumulatedSumForGap);
                            accumulatedSumForGap += tpProbabilityF;
                        }

                        // Records which sorted slot each kind landed in, so lookups by kind need
                        // no search.
                        indices[GetIndex(tacticalPointRulePerLevel.kind)] = k;
                    }
                }


                _validLevelsIndices = validLevelsIndices.ToArray();
                _validLevelsCount = validLevelsIndices.Count;
            }
        }
    }
	#endregion
	#region Public static methods
    /// <summary>
    /// Descending comparer: the higher probability sorts first, and equal probabilities compare as
    /// 0, whose relative order Array.Sort does not preserve.
    /// </summary>
    public static int CompareTPGenerationRules(TacticalPointGenerationRule x, TacticalPointGenerationRule y)
    {
        int prob1 = x.probability, prob2 = y.probability;
        if (prob1 == prob2)
        {
            return 0;
        }
        else if(prob1 > prob2)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }
	#endregion
    #region Private static methods
    /// <summary>
    /// Returns -1 for a level with no rules; a level outside the table throws.
    /// </summary>
    private static int GetIndex(int[][] indices, int level, ETacticalPointKind kind)
    {
        int[] eps = indices[level];
        if (eps == null)
        {
            return -1;
        }

        return eps[GetIndex(kind)];
    }
	#endregion
	#region TotalAmount methods	
    /// <summary>
    /// Remaining draws for the level, lowered by each successful GenerateURI call.
    /// </summary>
    public int GetTotalAvailableAmount(int level)
    {
        return _amountPerLevel[level];
    }

    /// <summary>
    /// Reports the stored rule's remaining maximumAmount, which draws without overrides reduce. A
    /// level without rules gives 0.
    /// </summary>
    public int GetAvailableAmount(int level, ETacticalPointKind kind)
    {
        int index2 = GetIndex(_tacticalPointRulesIndices, level, kind);
        if (index2 < 0)
        {
            return 0;
        }

        return _tacticalPointRules[level][index2].maximumAmount;
    }
	#endregion TotalAmount methods
	#region Probability methods
    /// <summary>
    /// Returns the fraction computed at load time; overrides passed to GenerateURI don't change it.
    /// </summary>
    public float GetTotalProbability(int level)
    {
        return _probabilityPerLevel[level];
    }

    public float GetProbability(int level, ETacticalPointKind kind)
    {
        int index2 = GetIndex(_tacticalPointRulesIndices, level, kind);
        if (index2 < 0)
        {
            return 0.0f;
        }

        return _tacticalPointRules[level][index2].probabilityF;
    }

    public float GetProbabilityGap(int level, ETacticalPointKind kind)
    {
        int index2 = GetIndex(_tacticalPointRulesIndices, level, kind);
        if (index2 < 0)
        {
            return 0.0f;
        }

        return _tacticalPointRules[level][index2].probabilityGapF;
    }
	#endregion
	#region Public static methods
    public static int GetIndex(ETacticalPointKind kind)
    {
        return (int)UnityEngine.Mathf.Log((int)kind, 2);
    }

    public static ETacticalPointKind GetKind(int index)
    {
        return (ETacticalPointKind)(1 << index);
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Copies fromRules into toRules slot by slot over the shorter length, then applies
    /// newPorbabilities, indexed by kind index. Entries other than NoChangeForProbability replace
    /// that kind's probability, and the remaining kinds share probabilityRest in proportion to
    /// their original probabilities. newPorbabilities needs an entry for every kind index present.
    /// probabilitySum returns the total of the resulting probabilities.
    /// </summary>
    public static TacticalPointGenerationRule[] CopyAndAdjusRules(TacticalPointGenerationRule[] toRules
                                                                  , TacticalPointGenerationRule[] fromRules
                                                                  , int[] newPorbabilities
                                                                  , int probabilityRest
                                                                  , out int probabilitySum)
    {
        probabilitySum = 0;
        int lenProbabilities = newPorbabilities == null ? 0 : newPorbabilities.Length;
        int adjustedUnmatchedSum = 0;
        int sumUnmatchedSum = 0;

        //Copy and adjust this rules
        int count = Math.Min(fromRules.Length, toRules.Length);

        for (int i = 0; i < count; ++i)
        {
            var curRuleOriginal = fromRules[i];
            var curRuleCopyTo = toRules[i].CopyFrom(curRuleOriginal);

            if (lenProbabilities > 0)
            {
                int tpType = MiniGameTacticalPointsGenerator.GetIndex(curRuleCopyTo.kind);
                int newProb = newPorbabilities[tpType];
                if (newProb != NoChangeForProbability)
                {
                    //In case, if 'newPorbabilities' contains new (adjusted) probabilities for existing tp generation rules - needs to take into consideration
                    curRuleCopyTo.SetProbability(newProb);

                    adjustedUnmatchedSum += newProb;
                }
                else
                {
                    //If 'newPorbabilities' doesn't contains new (adjusted) probabilities for existing tp generation rules - should fill otherly
                    sumUnmatchedSum += curRuleCopyTo.probability;
                }
            }
        }

        int calculatedCommonSum = probabilityRest;

        //адаптируем в соответствии с existtp rules
        for (int i = 0; i < count; ++i)
        {
            var curCopyRule = toRules[i];
            int tpTypeForCopied = GetIndex(curCopyRule.kind);
            if (lenProbabilities > 0 && (newPorbabilities[tpTypeForCopied] == NoChangeForProbability))
            {
                var curOldValue = curCopyRule.probability;
                // Example: originals A 50, B 30 and C 20, with A overridden to 60 and
                // probabilityRest 40. B gets (int)(40 * 30 / 50) = 24 and C gets 16, so
                // probabilitySum is 100. Truncation can leave the sum slightly short, and when the
                // unchanged kinds sum to 0 they keep their probabilities.
                int newCalcDefaultProb = sumUnmatchedSum != 0 ? (int)(calculatedCommonSum * (curOldValue / (float)sumUnmatchedSum)) : curOldValue;


                curCopyRule.SetProbability(newCalcDefaultProb);
            }

            probabilitySum += curCopyRule.probability;
        }

        //Resort to correspond value of it probability
        if (lenProbabilities > 0)
        {
            // Re-sorts by descending probability so the draw order matches the adjusted values.
            Array.Sort(toRules, CompareTPGenerationRules);
        }
        
        return toRules;
    }

    public string GenerateURIWithDefaultLevelMatching(int level, bool provideDefaultUriIfNull = true)
    {
		return GenerateURI(level
		                   , provideDefaultUriIfNull
		                   , true
		                   , _levelSelectionKind);
    }

    public string GenerateURIWithCustomLevelMatching(int level, ELevelSelectionKind kind, bool provideDefaultUriIfNull = true)
    {
		return GenerateURI(level
		                   , provideDefaultUriIfNull
		                   , true
		                   , kind);

    }

    /// <summary>
    /// Works like the custom-matching call, but the given probability overrides apply to this draw
    /// only.
    /// </summary>
    public string GenerateURIWithCustomLevelMatchingEx(int level
											, ELevelSelectionKind kind
											, bool provideDefaultUriIfNull = true
                                            , int[] newPorbabilities = null
                                            , int probabilityRest = 0)
    {
		return GenerateURI(level
												 , provideDefaultUriIfNull
												 , true
												 , kind
                                                 , newPorbabilities
                                                 , probabilityRest);
    }

    /// <summary>
    /// Resolves the level, then walks the rules in stored order with a running sum: rule i wins
    /// when the random value r lies in (gapSum, gapSum + probabilityF] and the rule has amount
    /// left. For example, with probabilityF 0.5 then 0.3, r = 0.65 picks the second rule, and r =
    /// 0.9 matches nothing and falls through to the default. Without useLevelRules, level must
    /// index the table directly.
    /// </summary>
    public string GenerateURI(int level
                              , bool provideDefaultUriIfNull = true
                              , bool useLevelRules = false
							  , ELevelSelectionKind kind = ELevelSelectionKind.Exact
                              , int[] newPorbabilities = null
                              , int probabilityRest = 0)
    {
        level = useLevelRules ? GetValidLevel(level, kind) : level;
        TacticalPointGenerationRule[] tacticalPointRulesArray = level >= 0 ? _tacticalPointRules[level] : null;
        // ceillingProbabilityRaw serves only as a check that the level has some nonzero
        // probability.
        float totalProbability = GameRandom.random.Value, ceillingProbabilityRaw = level >= 0 ? _probabilityPerLevel[level] : 0.0f;

        if (tacticalPointRulesArray != null && newPorbabilities != null && newPorbabilities.Length > 0)
        {
            int sum;
            MiniGameTacticalPointsGenerator.CopyAndAdjusRules(_tacticalPointTempRules
                                                              , tacticalPointRulesArray
                                                              , newPorbabilities
                                                              , probabilityRest
                                                              , out sum);
            // With overrides, the ceiling is recomputed from the adjusted sum, and the scratch
            // rules replace the stored row for this draw.
            ceillingProbabilityRaw = sum * LowerBound;

            tacticalPointRulesArray = _tacticalPointTempRules;
        }

        if ((tacticalPointRulesArray != null)
            && (ceillingProbabilityRaw > 0.0f)
            && (_amountPerLevel[level] > 0)
            && (totalProbability > 0.0f)
			&& (level != NotFoundLevel))
        {
            float gapSum = 0.0f;
            for (int i = 0, max = tacticalPointRulesArray.Length; i < max; ++i)
            {
                TacticalPointGenerationRule rule = tacticalPointRulesArray[i];
                float probabilityF = rule.probabilityF;
                float randomUpbound = gapSum + probabilityF;

                // A kind whose amount is used up still owns its interval, so a value landing there
                // yields the default rather than another kind, since the intervals don't overlap.
                if ((rule.maximumAmount > 0)
                    && ((totalProbability > gapSum)
                    && (totalProbability <= randomUpbound)))
                {
                    // Without overrides this lowers the stored rule's amount for later draws. With
                    // overrides it lowers the scratch copy, which the next override call rewrites
                    // from the stored rule. The level total drops in both cases.
                    --rule.maximumAmount;
                    --_amountPerLevel[level];
                    string retval = _library.GetRandomTpUriOfKind(rule.kind);
                    // A null URI from the library becomes DefaultTpToGenerate when
                    // provideDefaultUriIfNull is set.
                    return retval == null && provideDefaultUriIfNull ? DefaultTpToGenerate : retval;
                }

                // Capped at 1, so once the running sum reaches 1 no later rule can match.
                gapSum = Mathf.Min(gapSum + probabilityF, 1f);
            }
        }

        // Reached when the level is unknown or has no rules, its probability or amount total is 0,
        // the random value is 0, or no rule matched.
        return provideDefaultUriIfNull ? DefaultTpToGenerate : null;
    }

    /// <summary>
    /// Keeps a valid requested level as it is. Otherwise, with a non-Exact kind and at least one
    /// valid level, a request below the lowest or above the highest valid level clamps to that end
    /// whatever the kind; e.g. valid [1, 4] with request 0 gives 1 even for ToLower. Between those
    /// ends, ToLower, ToHigher and ToNearest pick from the neighbouring valid levels, with ties
    /// going lower.
    /// </summary>
    public int GetValidLevel(int requestedLevel, ELevelSelectionKind kind = ELevelSelectionKind.Exact)
    {
        int level = (requestedLevel < _totalLevelsCount) && (requestedLevel >= 0) && (Array.BinarySearch(_validLevelsIndices, requestedLevel) >= 0) ? requestedLevel : NotFoundLevel;

        if ((level == NotFoundLevel) && (kind != ELevelSelectionKind.Exact) && (_validLevelsCount > 0))
        {
            int lwrLevel = _validLevelsIndices[0];
            int uppLevel = _validLevelsIndices[_validLevelsIndices.Length - 1];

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
                // lowerLevel ends as the largest valid level not above the request and nextLevel
                // as the first valid level above it. For example, valid [1, 4, 8] and request 5
                // give 4 and 8, and ToNearest picks 4.
                for (int i = 0, max = _validLevelsIndices.Length; i < max; ++i)
                {
                    int curLevel = _validLevelsIndices[i];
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
