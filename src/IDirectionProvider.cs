using UnityEngine;

/// <summary>
/// Интерфейс, обозначающий, что данный класс может выдавать направление
/// </summary>
public interface IDirectionProvider
{
	/// <summary>
	/// The direction the object faces.
	/// </summary>
	Vector3 Direction { get; }
}
