/*
 * Loads stored options in Awake, ahead of any Start calls in the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using Newtonsoft.Json;

public class OptionsLoader : MonoBehaviour
{

	void Awake()
	{
        Options.Load();
	}

}
