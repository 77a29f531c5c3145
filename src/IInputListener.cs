using UnityEngine;


/// <summary>
/// Объект может реагировать на действия мыши
/// </summary>
public interface IInputListener
{
    /// <summary>
    /// Called for mouse clicks and drags on the object.
    /// </summary>
    void OnMouseClick(MouseEvent eventData);
    void OnMouseDrag(MouseEvent eventData);
}
