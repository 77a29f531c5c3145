#region Imports

#region .NET

using System;

#endregion .NET

#region UnityEngine

using UnityEngine;

#endregion UnityEngine

#region Controllers

#endregion Controllers

#region Implementation

#region Project





#endregion Project

#endregion Implementation

#endregion Imports

/// <summary>
/// Класс описывающий врага, который генерируется в кампании и сидит в засаде.
/// </summary>
[Serializable]
public class Enemy
{
    /// <summary>
    /// Время задержки перед злентем.
    /// </summary>
    public float delayTime;

    /// <summary>
    /// Объект со скриптом The100.CharacterHolder для получения контекста.
    /// </summary>
    public GameObject obj;

    /// <summary>
    /// Чтобы все таки зайти в поезд или нет.
    /// </summary>
    public bool enterTrain = true;

    #region Nested
    [NonSerialized]
    private CharacterContext _context;

    public CharacterContext CharacterContext { get { return _context; } set { _context = value; } }

    public CharacterContext GetCharacterContext()
    {
        // Prefers the context on the holder component of obj and falls back to the stored one.
        return GetContext<CharacterContext, CharacterHolder>(CharacterContext, obj);
    }
    #endregion

    #region Nested transport

    [NonSerialized]
    private TransportContext _transportContext;

    public TransportContext TransportContext { get { return _transportContext; } set { _transportContext = value; } }

    public TransportContext GetTransportContext()
    {
        return GetContext<TransportContext, TransportHolder>(TransportContext, obj);
    }
    #endregion

    private static TContext GetContext<TContext, TContextHolder>(TContext defaultValue, GameObject go)
            where TContext : BaseContext
            where TContextHolder : BaseHolder<TContext>
    {
        // A missing object, a missing holder or a holder with a null Context all lead to the
        // fallback value.
        TContextHolder holder = go != null ? go.GetComponent<TContextHolder>() : null;
        TContext context = holder != null ? holder.Context : null;
        if (context == null)
        {
            context = defaultValue;
        }

        return context;
    }
}
