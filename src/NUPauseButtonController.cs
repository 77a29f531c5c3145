/*
 * Toggles the game's pause state from a button and keeps its icon in step. Awake replaces the
 * button's click listeners with the toggle. Update checks Game.IsPaused every frame and swaps the
 * sprite only when the state changes: play while paused, pause otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NUPauseButtonController : MonoBehaviour
{
    public Sprite pauseButton;
    public Sprite playButton;
    public Image buttonImage;
    
    private bool _oldState;
    
    private void Awake()
    {
        var button = gameObject.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnPauseButtonClick);
        }
    }
    
    private void Start()
    {
        // Seeded from the current state, so the prefab's sprite stays until the first change.
        _oldState = Game.IsPaused;
    }
    
    public void OnPauseButtonClick()
	{
		if(Game.IsPaused) {
            Game.Resume();
		}
		else {
            Game.Pause();
		}
    }
    
    private void Update()
    {
        if (Game.IsPaused != _oldState)
        {
            _oldState = Game.IsPaused;
            buttonImage.sprite = Game.IsPaused ? playButton : pauseButton;
        }
    }
}
