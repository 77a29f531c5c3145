/*
 * A persistent scene object that connects Unity to the game. Awake sets up logging, input, the
 * frame-rate cap and the sound root once. Update runs every frame: it advances Game by the frame's
 * delta time and keeps the audio listener at the main camera's position.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// GameHolder is a monoBehaviour connection between Unity and Game
/// </summary>
public class GameHolder : MonoBehaviour
{
    public GameObject audioListenerObj;

    private BaseInputManager _inputManager;

    public void Awake()
    {
        // Keeps this object and its child input manager alive across scene loads.
        DontDestroyOnLoad(this);

        gameObject.AddComponent<CustomLog>();

        _inputManager = GetComponentInChildren<BaseInputManager>();

        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        if (SpecialModifiers.Context.EnableFpsRestriction60)
        {
            Application.targetFrameRate = SpecialModifiers.Context.maxFps;
        }

        SoundManager.CreateSoundRoot(transform);
    }

    public void OnNewSceneLoad()
    {
        if (_inputManager != null)
        {
            _inputManager.Init();
        }
    }

    [UsedImplicitly]
    private void Update()
    {
        var game = Game.Instance;
        if (game != null && !Game.isEntryStart)
        {
            game.Update(Time.deltaTime);
        }

        if (Camera.main != null)
        {
            audioListenerObj.transform.position = Camera.main.transform.position;
        }
    }
}
