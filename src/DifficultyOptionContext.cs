using System;
using UnityEngine;

[Serializable]
public class DifficultyOptionContext {
    public bool enabled;
    public EHardcoreOptions flag;
    public GameUsage gameUsage;
    /// <summary>
    /// Sets the order in which the options appear in the dialog.
    /// </summary>
    public int order; // this is the order in which the elements appear on the dialog
    public string name;
    public string description;
    public float scoreModifierMin;
    public float scoreModifierMax;
    public float sliderMin;
    public float sliderMax;
    public float sliderStep;
    [Range(0f, 1f)]
    public float sliderValue; // slider starting value
    public string sliderPrefix;
    public string sliderSuffix;
    /// <summary>
    /// Levels 0..4; the range 0..4 marks the option as always on.
    /// </summary>
    [MinMaxRange(0f, 4f, 0)]
    public MinMaxRange activeLevels;
    public float[] levelValues;
    public string[] valueNames;
}
