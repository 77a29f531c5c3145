#region Imports

#region .NET

using System;
using System.Collections.Generic;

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
public class ObstacleNode
{
    /// <summary>
    /// Координаты препятствия.
    /// </summary>
    public Vector2 position;

    /// <summary>
    /// Список препятствий.
    /// </summary>
    public List<Obstacle> obstacles = new List<Obstacle>();
}
