/*
 * Keeps the SALManager singleton alive across scene loads. Awake initializes it, Update drives it
 * with GameTime's delta, OnGUI draws the debug panel, and OnDestroy finalizes it.
 */
using UnityEngine;

public class TestSALHolder : MonoBehaviour
{
    private readonly SALDebugGUIHelper _debugGuiHelper = new SALDebugGUIHelper();

    private void Awake()
    {
        Object.DontDestroyOnLoad(base.gameObject);
        Singleton<SALManager>.Init();
    }

    private void OnDestroy()
    {
        Singleton<SALManager>.Fini();
    }

    private void Update()
    {
        Singleton<SALManager>.instance.Update(GameTime.time.DeltaTime);
    }

    private void OnGUI()
    {
        _debugGuiHelper.OnGUI();
    }
}
