/*
 * Shows a full-screen loading overlay while a save is loaded, a scene is switched or a new game is
 * built, and fades it in and out. The overlay is a single instance made from a prefab on first use
 * of Instance, and it survives scene changes. The static entry points store what to load, switch
 * the canvas on, start the fade-in and arm a timer that is built with the fade time. When that
 * timer calls back, a coroutine either builds the new game and then loads the start scene, or
 * destroys the current scene, applies the save slot and loads the scene asynchronously. Update
 * drives the alpha from the fade timer and shows the progress. Once the scene is loaded, the
 * fade-out runs and the canvas is switched off.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Loading screen
/// </summary>
public class NUScreenLoader : MonoBehaviour
{
	private const string ObjectName = "NUScreenLoader";

	/// <summary>
	/// Set by the Instance getter, so every static entry point works on the same overlay object.
	/// </summary>
	private static NUScreenLoader _instance;

	public Text txtLocomotiveName;

	public Text txtDescription;

	public Text txtAdvice;

	public Text txtProgress;

	public Image spriteBG;

	public CanvasGroup canvasGroup;

	private AsyncOperation _ao;

	private Timer _timerShowLoadScreen;

	private string _levelName;

	private SaveGameProvider.Slot _loadSlot;

	private string _newGameName;

	private Difficulties _newGameDifficulties;

    private bool _newGameSandbox;

	/// <summary>
	/// Static because the static ProgressRun adds to it. Update only ever raises it to the async
	/// operation's progress, so during one load the shown percentage never goes down.
	/// </summary>
	private static float _newGameProgress;

	/// <summary>
	/// Awake replaces this default with dimmerShowTime. The same value is the timer's duration, so
	/// the load coroutine starts only after about one full fade-in.
	/// </summary>
	private float _fadeTime = 0.5f;

	private bool _isFadeIn;

	/// <summary>
	/// Seconds of fade done, kept within 0.._fadeTime; the alpha is _fadeTimer / _fadeTime.
	/// </summary>
	private float _fadeTimer;

	private StartScreenLoader _screenContent;

	public static NUScreenLoader Instance
	{
		get
		{
			if (_instance == null)
			{
                // Instantiate runs Awake, which calls DontDestroyOnLoad, so this object survives
                // every scene it loads.
                GameObject instance = Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefPanelScreenLoader);
				instance.name = ObjectName;
				
				_instance = instance.GetComponent<NUScreenLoader>();
			}

			return _instance;
		}
	}

	public void Awake()
	{
        SpecialModifiersGUIContext smHolderGUI = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
		_fadeTime = smHolderGUI.dimmerShowTime;
		_timerShowLoadScreen = new Timer(_fadeTime, OnTimerShowLoadScreen);
		DontDestroyOnLoad(gameObject);
		
		// Starts invisible and inactive, so IsOnLoad stays false and Update does nothing until a
		// load begins.
		canvasGroup.alpha = 0f;
		canvasGroup.gameObject.SetActive(false);
	}

	public bool IsOnLoad
	{
		// True from the moment a load switches the canvas on until Update switches it off at the
		// end of the fade-out.
		get { return canvasGroup.gameObject.activeSelf; }
	}

	private StartScreenLoader StartScreenLoader
	{
		get { return _screenContent ?? (_screenContent = new StartScreenLoader()); }
	}

	public void ShowInAsyncLoadScene()
	{
		SetLoadingScreenContent();
	}

    public static void NewGame(string gameName, Difficulties difficulties, bool sandbox)
	{
		Instance.CreateAsyncNewGame(gameName, difficulties, sandbox);
		// Passing true makes StartScreenLoader move to new content before the texts and image are
		// filled.
		Instance.SetLoadingScreenContent(true);
	}

	public static void LoadScene(string name, SaveGameProvider.Slot slot)
	{
		Instance.Load(name, slot);
	}

	public static void LoadScene(string name)
	{
		Instance.Load(name, null);
	}

	private void Load(string sceneName, SaveGameProvider.Slot slot)
	{
		// With the world-map test flag on, the switcher is visible only when the target is the
		// world-map scene; in every other case it is hidden.
		if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest
			&& Equals(sceneName, BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.WorldMapSceneName))
		{
			WorldMapSwitcher.Instance.IsVisible = true;
		}
		else
		{
			WorldMapSwitcher.Instance.IsVisible = false;
		}

		// The switcher is visible here only when the target is the world-map scene, so that name
		// is swapped for a town scene: the last visited town if there is one, otherwise the
		// literal below.
		if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest 
		    && !Equals(sceneName, BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.MainMenuSceneName) 
		    && WorldMapSwitcher.Instance.IsVisible)
		{
			// Default scene name, used when GetLastVisitedTown returns null.
			string sceneNameFin = "Portland";

			// restore last visited city
			WorldMapTown currentTown = Game.wmNodeManager.GetLastVisitedTown();
			if (currentTown != null) {
				sceneNameFin = currentTown.Name;
			}
			
			WorldMapNode currentNode = Game.wmNodeManager.CurrentNode;
			if (currentNode != null && currentNode.IsRealTown) {
				sceneName = sceneNameFin;
			}
			if (Equals(sceneName, BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.WorldMapSceneName)) {
				sceneName = sceneNameFin;
			}
		
			Instance.LoadAsyncLevel(sceneName, slot);
			Instance.SetLoadingScreenContent(true);
			return;
		}

		Instance.LoadAsyncLevel(sceneName, slot);
		Instance.SetLoadingScreenContent(true);
	}


	public void ShowLoadScreen()
	{
		SetLoadingScreenContent();
	}

	private void SetLoadingScreenContent(bool isUpdate = false)
	{
		// ShowLoadScreen and ShowInAsyncLoadScene pass false and reuse the current content; the
		// load paths pass true to pick new content.
		if (isUpdate)
		{
			StartScreenLoader.Update();
		}

		AsyncLoadImage currentLevelContent = StartScreenLoader.CurrentLoadingScreen;

		// With no content, the texts, the image and the progress label are all left as they were.
		if (currentLevelContent == null)
		{
			return;
		}

		txtAdvice.text = StartScreenLoader.CurrentAdvice.Localize(ELCategory.GameLogic);
		txtLocomotiveName.text = currentLevelContent.name.Localize(ELCategory.Name);
		txtDescription.text = currentLevelContent.description.Localize(ELCategory.Event);
		spriteBG.sprite = currentLevelContent.sprite;
		spriteBG.color = UIHelper.GetColor(255, 255, 255, 200);
		
		SetProgresText(0);
	}


	/// <summary>Starts async new game.</summary>
	/// <param name="gameName">Game name.</param>
	/// <param name="difficulties">Game difficulty.</param>
	/// <param name="sandbox">Is sandbox game.</param>
    public void CreateAsyncNewGame(string gameName, Difficulties difficulties, bool sandbox)
	{
		// Switching the canvas on makes IsOnLoad true, so from now on Update ticks the timer and
		// refreshes the progress.
		canvasGroup.gameObject.SetActive(true);

		_newGameName = gameName;
		_newGameDifficulties = difficulties;
		_newGameSandbox = sandbox;

		// Cleared here; CreateNewGameProgress fills both from the slot that the new game returns.
		_levelName = null;
		_loadSlot = null;
		_newGameProgress = 0;

		SetProgresText(0);
		// _fadeTimer is not reset, so a fade-out still running from the last load turns back into
		// a fade-in from its current alpha.
		_isFadeIn = true;

		// With no operation yet, Update shows only _newGameProgress until LoadSceneProgress
		// creates one.
		_ao = null;
		_timerShowLoadScreen.Enable = true;
	}

	/// <summary>Starts async load level.</summary>
	/// <param name="levelName">Name of scene.</param>
	/// <param name="slot">Save slot.</param>
	public void LoadAsyncLevel(string levelName, SaveGameProvider.Slot slot)
	{
		canvasGroup.gameObject.SetActive(true);

		// An empty name sends OnTimerShowLoadScreen down the scene-load branch.
		_newGameName = null;
		_newGameDifficulties = null;
		
		_levelName = levelName;
		_loadSlot = slot;
		_newGameProgress = 0;

		SetProgresText(0);
		_isFadeIn = true;

		_ao = null;
		_timerShowLoadScreen.Enable = true;
	}

	/// <summary>Show loading.</summary>
	public void Update()
	{
		float deltaTime = Time.deltaTime;
		// Time.deltaTime is 0 while Time.timeScale is 0, for example when paused. The real frame
		// time is used instead, so the fade and the timer still move.
		if (deltaTime <= 0)
		{
			deltaTime = Game.RealDeltaTime;
		}
		
		if (_isFadeIn)
		{
			if (_fadeTimer < _fadeTime)
			{
				// Example with _fadeTime 0.5 and frames of 0.2 s: 0.2, 0.4, then 0.6 clamped to
				// 0.5, which gives alpha 0.4, 0.8 and 1.
				_fadeTimer = Mathf.Clamp(_fadeTimer + deltaTime, 0, _fadeTime);
			}
		}
		else
		{
			if (_fadeTimer > 0)
			{
				_fadeTimer = Mathf.Clamp(_fadeTimer - deltaTime, 0, _fadeTime);
			}

			// The canvas is switched off only after the fade-out reaches zero. That ends IsOnLoad,
			// so the timer and the progress stop updating.
			if (_fadeTimer <= 0 && canvasGroup.gameObject.activeSelf)
			{
				canvasGroup.gameObject.SetActive(false);
			}
		}

		if (IsOnLoad)
		{
			_timerShowLoadScreen.Update(deltaTime);
			canvasGroup.alpha = Mathf.Clamp01(_fadeTimer / _fadeTime);

			if (_ao != null)
			{
				float progress = _ao.progress;
				// Keeps the larger value: if earlier steps left 0.3 and the scene operation
				// reports 0.1, 0.3 is still shown.
				_newGameProgress = progress > _newGameProgress ? progress : _newGameProgress;
			}

			SetProgresText(_newGameProgress);
		}
	}

	private void OnTimerShowLoadScreen()
	{
		// The stored new-game name picks the branch; LoadAsyncLevel clears it and
		// CreateAsyncNewGame sets it.
		if (!string.IsNullOrEmpty(_newGameName))
		{
			StartCoroutine(CreateNewGameProgress());
		}
		else
		{
			StartCoroutine(LoadSceneProgress());
		}
	}

	/// <summary>
	/// Steps the target enumerator to its end and yields each item to the coroutine runner, adding
	/// 0.1 to the shared progress after each resumed step. It then passes the last yielded item,
	/// cast to T, to output; an empty target passes (T)null.
	/// </summary>
	public static IEnumerator ProgressRun<T>(IEnumerator target, Action<T> output)
	{
		object result = null;

		while (target.MoveNext())
		{
			result = target.Current;
			yield return result;

			_newGameProgress += 0.1f;
		}

		output((T)result);
	}

	private IEnumerator CreateNewGameProgress()
	{
		// The current scene is destroyed before the new game is built, so the two never exist
		// together.
		if (Game.Instance != null && Game.Instance.currentScene != null)
		{
			Game.Instance.currentScene.Destroy();
			Game.Instance.currentScene = null;
		}

		_newGameProgress = 0;

		SaveGameProvider.Slot slot = null;
        // Waits while GeneralHelper.Run drives Game.NewGame, and keeps the slot it outputs.
        yield return GeneralHelper.Run<SaveGameProvider.Slot>(Game.NewGame(_newGameName, _newGameDifficulties, _newGameSandbox), output => slot = output);

        SpecialModifiersContext smHolder = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context;

        String initialSceneName = smHolder.startSceneName;

		// With no slot, no scene is loaded and _isFadeIn stays true, so the overlay stays shown.
		if (slot != null)
		{
			_loadSlot = slot;
			_levelName = initialSceneName;

			yield return LoadSceneProgress();
		}
	}

	private IEnumerator LoadSceneProgress()
	{
		if (Game.Instance != null && Game.Instance.currentScene != null)
		{
			// In world-map test mode at a station, the station controller becomes the current
			// scene so that it is the one destroyed; the world map is hidden as well.
			if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest && Game.IsStation)
			{
				Game.Instance.currentScene = StationSceneController.instance;
				//take any opportunity to hide worldmap

				if (WorldMapSwitcher.Instance.IsVisible)
				{
					WorldMapSwitcher.Instance.Hide(true);
				}
			}

			Game.Instance.currentScene.Destroy();
			Game.Instance.currentScene = null;
		}

		if (_loadSlot != null)
		{
			// The saved state is applied before the scene load starts.
			Game.ApplyGameState(_loadSlot);
		}

		_ao = SceneManager.LoadSceneAsync(_levelName);

		// Polls once per frame; meanwhile Update reads _ao.progress for the label.
		while (!_ao.isDone)
		{
			yield return null;
		}

		// Starts the fade-out, and Update switches the canvas off when the fade reaches zero.
		_isFadeIn = false;
		
		// Frees the assets that are no longer referenced after the scene switch.
		Resources.UnloadUnusedAssets();

		yield return _ao;
	}

	private void SetProgresText(float progress)
	{
		StringBuilder builder = new StringBuilder();
		// The localized template must keep the {persent} placeholder, because it is replaced after
		// translation.
		builder.Append("Loaded: {persent}".Localize(ELCategory.GameLogic));
		builder.Replace("{persent}", UIHelper.PercentToString(progress, true));
		
		txtProgress.text = builder.ToString();
	}
}
