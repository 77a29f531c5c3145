using UnityEngine;

/// <summary>
/// Common base type for UI components; it adds no behaviour of its own.
/// </summary>
public class NUBaseComponent : MonoBehaviour
{}

/// <summary>
/// БАЗОВАЯ СУЩНОСТЬ ДЛЯ ВСЕГО 
/// </summary>
public abstract class NUBaseObject : MonoBehaviour
{
    public abstract void Show( bool showState = true );
}
