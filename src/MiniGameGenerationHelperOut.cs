/// <summary>
/// Output structures of parsed tactical points generation rules.
/// </summary>
public class MiniGameGenerationHelperOut
{
    /// <summary>
    /// Levels are indexed 0 to totalLevelsCount - 1; validLevelsIndices lists the ones that have
    /// rules.
    /// </summary>
    public int totalLevelsCount;
    public int validLevelsCount;
    public int[] validLevelsIndices;
    public TacticalPointGenerationRule[][] tacticalPointRules;
    public int[][] tacticalPointRulesIndices;
    public int[][] generatedFillPercengate;
}
