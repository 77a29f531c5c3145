using UnityEngine;

/// <summary>
/// Simple test MonoBehaviour for EditorTestMiniGameGenerationRules.
/// </summary>
public class MiniGameGenerationRulesHolder : MonoBehaviour 
{
	#region Public members
    /// <summary>
    /// Serialized rules read through Preloader.LoadPrefab.
    /// </summary>
    public MiniGameGenerationRulesContext context;
	#endregion
}

/// <summary>
/// Context class for minigames generation rules.
/// </summary>
[System.Serializable]
public class MiniGameGenerationRulesContext
{
    public MiniGameGenerationRule[] miniGameRules;
}

/// <summary>
/// Context class for concrete level of mini game. 
/// Contains list of all generation types with percentage of visibility for distinct TPt kind depending on current level requirements.
/// </summary>
[System.Serializable]
public class MiniGameGenerationRule
{
    /// <summary>
    /// Zero-based level; in an array the entries go in ascending level order.
    /// </summary>
    public int level;
    public TacticalPointGenerationRule[] tacticalPointRules;
}
