using UnityEngine;

/// <summary>
/// Интерфейс, обозначающий, что данный класс может выдавать набор мешей для сетки
/// </summary>
public interface IMeshableEditor
{
	/// <summary>
	/// Mesh used for the grid.
	/// </summary>
	Mesh Mesh { get; }
}
