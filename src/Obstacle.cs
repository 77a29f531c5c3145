#region Imports

#region .NET

using System;

#endregion .NET

#region UnityEngine

using UnityEngine;

#endregion UnityEngine

#region Implementation

#region Project



#endregion Project

#endregion Implementation

#endregion Imports

/// <summary>
/// Класс обозначающий препятствие для TP.
/// </summary>
[Serializable]
public class Obstacle
{
    /// <summary>
    /// Объект препятствия.
    /// </summary>
    public GameObject obj;

    /// <summary>
    /// Вероятность возникновения.
    /// </summary>
    public float prob;

    /// <summary>
    /// Угол возникновения.
    /// </summary>
    public float angle;
}
