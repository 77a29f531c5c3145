using UnityEngine;

/// <summary>
/// Объект, который можно перемещать и поворачивать
/// </summary>
public interface IMovable : ICoursable, IDirectionProvider, IPositionProvider
{
    /// <summary>
    /// Sets position and direction directly.
    /// </summary>
    void SetPosition(Vector3 position);
    void SetDirection(Vector3 direction);
}
