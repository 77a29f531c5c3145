using UnityEngine;


/// <summary>
/// Объект может взаимодействовать с пользователем
/// </summary>
public interface IInteractable
{
    /// <summary>
    /// The object calls the matching Interact overload on the visitor.
    /// </summary>
    void Action(IActionVisitor actionVisitor, InputOptions inputOptions);
}
