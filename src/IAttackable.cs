using UnityEngine;

/// <summary>
/// Атакуемый объект.
/// </summary>
public interface IAttackable : ICoursable, IDirectionProvider, IPositionProvider
{
	float Hp { get; }
	int Id { get; }
	/// <summary>
	/// ParentId and IsConnectedToCarriage tie the target to the carriage it belongs to.
	/// </summary>
	int ParentId { get; }
	bool IsConnectedToCarriage { get; }
	/// <summary>
	///  точка смещения для просчёта атаки
	/// </summary>
	Vector3 AttackOffset { get; }
}
