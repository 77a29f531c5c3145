using UnityEngine;

/// <summary>
/// Кнопка в панели быстрого доступа
/// </summary>
public interface IActionPanelCommand : IBaseCommand
{
    /// <summary>
    /// Locked, enabled and active are separate states that the button shows apart.
    /// </summary>
    bool IsLocked { get; }
    bool IsEnabled { get; }
    bool IsActive { get; }
    /// <summary>
    /// The command acts for this actor, so it must be set before Execute.
    /// </summary>
    void SetActor(PersonController actor);
    Sprite Icon { get; }
    string TextValue { get; }
    /// <summary>
    /// Текст для тултипа фиксированный
    /// </summary>
    string TooltipText { get; }
    /// <summary>
    /// Значение закрашенной дуги до конца
    /// </summary>
    float FillAmount { get; }
    /// <summary>
    /// Cancel stops whatever the command started.
    /// </summary>
    void Cancel();
}
