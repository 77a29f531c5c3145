using UnityEngine;

/// <summary>
/// Описывает объекты, доступные для работы ремонтника.
/// </summary>
public interface IFixable
{
	/// <summary>
	/// Принимает хп для лечения, если принимает.
	/// </summary>
	/// <returns>Hp for this object.</returns>
	/// <param name="hp">Hp.</param>
	float AcceptFix(float hp, IExperienceReceiver dealer = null);
	/// <summary>
	/// Удаляет точку ремонтника.
	/// </summary>
	/// <param name="fixPoint">Fix point.</param>
	void DisposeFixPoint(FixPoint fixPoint);
	/// <summary>
	/// Процент хп.
	/// </summary>
	/// <value>The relative hp.</value>
	float RelativeHp { get; }
	/// <summary>
	/// Сбрасывает состояние ремонта.
	/// </summary>
	void ResetState();
	Vector3 Position { get; set; }
	float Hp { get; }
	float BaseHp { get; }
}
