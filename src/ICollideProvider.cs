using UnityEngine;

/// <summary>
/// Интерфейс, обозначающий, что данный класс может выдавать позицию и радиус для просчёта коллайдеров
/// </summary>
public interface ICollideProvider : IPositionProvider
{
	/// <summary>
	/// Radius around the provided position used for collision checks.
	/// </summary>
	float Radius { get; }
}
