/*
 * Base for scene controllers, mapping Unity's Awake, Start, OnGUI and OnDestroy onto abstract
 * scene and UI hooks. Awake publishes the static instance and the current scene. Start builds the
 * scene and sets a flag so the first UpdateScene call builds the UI and enters GamePlay before the
 * first per-frame update. Destroy marks the scene as destroying so UpdateScene stops, then
 * finalizes UI before scene and clears the instance.
 */
using UnityEngine;

public abstract class BaseGameScene<T> : MonoBehaviour, ISceneManageable where T : MonoBehaviour
{
    public static T instance;
    /// <summary>
    /// Set by Start and cleared by the first UpdateScene, which runs OnStartUI exactly once.
    /// </summary>
    protected bool starting;
    /// <summary>
    /// Once set, UpdateScene returns at once for the rest of the scene's life.
    /// </summary>
    protected bool destroying;

    protected abstract void OnAwakeScene();
    protected abstract void OnAwakeUI();
    protected abstract void OnStartScene();
    protected abstract void OnStartUI();
    protected abstract void OnUpdateScene(float dt);
    protected abstract void OnFiniScene();
    protected abstract void OnFiniUI();
    protected abstract void OnGuiGameScene();

    [JetBrains.Annotations.UsedImplicitlyAttribute]
    public void Awake()
    {
        instance = this as T;

        // Runs before the scene is recorded as current, so subclasses can load things ahead of
        // every other hook.
        OnAwakeGameSceneFirst();

        Game.Instance.currentScene = this;
        OnAwakeScene();
        OnAwakeUI();

        // Loading a main menu does not trigger OnNewSceneLoad.
        if (Game.Instance != null && Game.sceneType != ESceneType.MainMenu)
        {
            Game.Instance.OnNewSceneLoad();
        }
    }

    [JetBrains.Annotations.UsedImplicitlyAttribute]
    public void Start()
    {
        OnStartScene();
        starting = true;
    }

    /// <summary>
    /// Called by the game with the frame's delta, not by Unity; it does nothing before Awake has
    /// set the instance or after Destroy.
    /// </summary>
    public void UpdateScene(float dt)
    {
        if (instance == null || destroying)
            return;

        if (starting)
        {
            starting = false;
            OnStartUI();
            Game.State = GameLogic.EGameState.GamePlay;
        }

        OnUpdateScene(dt);
    }
    [JetBrains.Annotations.UsedImplicitlyAttribute]
    public void OnGUI()
    {
        // Keys are handled every GUI event, even when debug tools are off and the rest of this
        // method is skipped.
        GameKeysHandler.HandleKeys(Event.current);

        if (!BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableDebugTools)
            return;

        OnGuiGameScene();

        if (Game.showDebugInfo)
            UIHelper.DrawVersion();
    }

    public void Destroy()
    {
        destroying = true;
        DestroyScene();
    }

    protected virtual void UnityDestroyInternal()
    {
    }

    /// <summary>
    /// UI is finalized before the scene so views are gone before the managers they use. This runs
    /// from Destroy and on application quit.
    /// </summary>
    private void DestroyScene()
    {
        OnFiniUI();
        OnFiniScene();
        instance = null;
    }

    [JetBrains.Annotations.UsedImplicitlyAttribute]
    public void OnDestroy()
    {
        OnDestroyInternal();
        UnityDestroyInternal();
        LifetimeManager.LogLeaks();
    }

    public virtual void OnDestroyInternal()
    {
    }

    [JetBrains.Annotations.UsedImplicitlyAttribute]
    public void OnApplicationQuit()
    {
        DestroyScene();
    }

    protected virtual void OnAwakeGameSceneFirst() { }
}
