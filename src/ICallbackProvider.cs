using UnityEngine;

/// <summary>
/// Интерфейс для алгоритма создания смещения в зависимости от положения в поезде.
/// </summary>
public interface ICallbackProvider
{
    #region Public Methods

    /// <summary>
    /// Maps a world position to an index in the train order.
    /// </summary>
    int GetIndexByPosition(Vector3 position);

    /// <summary>
    /// Inserts the carriage at that position, shifting the offsets of carriages after it.
    /// </summary>
    void AddAtPosition(Carriage carriage, int position);

    /// <summary>
    /// Returns whether the carriage was found and removed.
    /// </summary>
    bool Remove(Carriage carriage);

    /// <summary>
    /// Recomputes all offsets from scratch.
    /// </summary>
    void ResetOffsets();

    #endregion
}
