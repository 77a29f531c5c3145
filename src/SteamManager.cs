/*
 * Minimal startup component: IsInitialized always returns false and Instance always returns null.
 * Start calls Debug.Init(true), then loads the next scene by build index.
 */
using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent, UsedImplicitly]
class SteamManager : MonoBehaviour
{
	public static ulong UserID { get; private set; }

	public static string UserName { get; private set; }

	public bool IsInitialized
	{
		get { return false; }
	}


	public static SteamManager Instance
	{
		get { return null; }
	}

	private void Start()
	{
		Debug.Init(true);

		int buildIndex = SceneManager.GetActiveScene().buildIndex;
		SceneManager.LoadScene(buildIndex + 1);
	}
}
