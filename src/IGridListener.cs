using UnityEngine;

/// <summary>
/// Реакция на действия с сеткой
/// </summary>
public interface IGridListener
{
    /// <summary>
    /// Реагирует на изменение видимости
    /// </summary>
	void OnGridVisibilityChange(Grid grid, MarkerType kind, bool force = false);
    /// <summary>
    /// Реагирует на изменение сетки
    /// </summary>
	void OnGridPositionChange(Grid grid, Vector3 offset);
    /// <summary>
    /// Реагирует на вращение объекта
    /// </summary>
	void OnGridDirectionChange(Grid grid, Vector3 parentPos, Quaternion rotation, Vector3 originValue);
    /// <summary>
    /// Реагирует на уничтожение роодительского объекта
    /// </summary>
	void OnGridDestroy(Grid grid);
}
