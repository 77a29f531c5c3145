using UnityEngine;

/// <summary>
/// Serializted object or game subsystem should implement this interface: 
/// </summary>
public interface ILocalized
{
    /// <summary>
    /// Called when the language changes so the object can refresh its text.
    /// </summary>
    void LocalizationChanged();
}
