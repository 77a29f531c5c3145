using System;
using System.Collections.Generic;

/// <summary>
/// Accidents on world-map travel. An accident type can happen while its feature (an
/// AccidentWhatKey) is switched on; with none switched on nothing happens.
/// </summary>
public static class AccidentManager
{
    /// <summary>
    /// Picks one of the switched-on accident types at random and lets it happen once: its feature
    /// is switched off and the accident sound plays. Returns whether an accident happened, so the
    /// caller stops the train.
    /// </summary>
    public static bool RunRandomAccident(WorldMapRoute route)
    {
        if (route == null)
        {
            return false;
        }

        var enabled = new List<AccidentWhatKey>();
        foreach (EAccidentType type in Enum.GetValues(typeof(EAccidentType)))
        {
            var key = new AccidentWhatKey(type);
            if (Game.featureManager.FeatureValue(key, false))
            {
                enabled.Add(key);
            }
        }

        if (enabled.Count == 0)
        {
            return false;
        }

        AccidentWhatKey accident = enabled[Game.random.Range(0, enabled.Count)];
        Game.featureManager.SetFeatureValue(accident, false);
        Game.soundManager.PlayUISound(ESoundUI.Accident);
        return true;
    }
}
