/*
 * Helpers that finalize or initialize Singleton<T> only when its static instance calls for it,
 * plus a coroutine wrapper that passes the last yielded value to a callback.
 */
using System;
using System.Collections;
using UnityEngine;

public static class GeneralHelper
{
    public static void FiniIfNotFull<T>(Singleton<T> argument) where T : Singleton<T>, new()
    {
        if (Singleton<T>.instance != null)
        {
            Singleton<T>.Fini();
        }
    }

    public static void InitIfFull<T>(Singleton<T> argument) where T : Singleton<T>, new()
    {
        if (Singleton<T>.instance == null)
        {
            Singleton<T>.Init();
        }
    }

   
    #region Coroutines
    public static IEnumerator Run<T>(IEnumerator target, Action<T> output)
    {
        object result = null;
        while (target.MoveNext())        
        {          
            result = target.Current;
            yield return result;
        }

        // The cast runs on the last value yielded; with no yields it casts null.
        output((T)result);
    }
    #endregion
}
