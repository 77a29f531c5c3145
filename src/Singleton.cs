/*
 * Keeps one T per closed type in the static field. Init constructs it, runs InnerInit and then
 * RegisterInLifeTimeManager, which by default passes it to LifetimeManager. Fini calls
 * DestroyInstance and nulls the field. Calling Init twice logs an error but still replaces the
 * instance.
 */
using UnityEngine;

public abstract class Singleton<T> where T : Singleton<T>, new() {
    public static T instance;

    protected Singleton() { }

    public static void Init() {
        if (instance != null) {
            Debug.LogError(typeof (T).Name + ": Init called more then once");
        }
        instance = new T();
        instance.InnerInit();
        instance.RegisterInLifeTimeManager();
    }

    protected virtual void RegisterInLifeTimeManager() {
        LifetimeManager.SetValue(instance, "");
    }

    public static void Fini() {
        if (instance == null) {
            Debug.LogError(typeof (T).Name + ": Fini is called more then once or before Init");
        }
        else {
            instance.DestroyInstance();
        }

        instance = null;
    }

    protected virtual void InnerInit() {}

    protected virtual void DestroyInstance() {}
}
