/*
 * Tracks objects through weak references. On demand it forces full garbage collection and logs
 * each tracked object that is still alive as a leak, together with the debug text given at
 * registration.
 */
using System;
using System.Collections.Generic;

public static class LifetimeManager
{
    private static readonly List<WeakReference> _references = new List<WeakReference>();
    private static readonly List<string> _referencesDebug = new List<string>();
	
    public static void SetValue(object obj, string debugInfo = "")
    {
        if (obj is WorldMapNode || obj is WorldMapTown)
        {
            return; // WorldMap nodes and towns aren't destroyed on map close
        }

        // The two lists grow in step, so index i pairs each reference with its debug text.
        _references.Add(new WeakReference(obj));
        _referencesDebug.Add(debugInfo);
    }

    public static void LogLeaks()
    {
        // Collecting, waiting for finalizers and collecting again also frees objects kept alive
        // only until their finalizers ran.
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        GC.WaitForPendingFinalizers();
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

        int count = _references.Count;
        int response = 0;
        string str = string.Empty;

        for (int i = 0; i < count; ++i)
        {
            if (_references[i].IsAlive)
            {
                str += ++response + ". Leaked Type:" + _references[i].Target.GetType() + " / "+ _referencesDebug[i]+"\n";
            }
        }
        if(response > 0)
        {
            Debug.LogWarning("There are " + response + "(of " + count + ") leaked object(s)\n" + str);
        }

        _references.Clear();
    }
}
