/*
 * Shows a chapter title card that fades in, waits for input, then fades out, running optional
 * callbacks once it is fully shown and once it has closed. Show fills the texts and image, plays
 * the sound and starts the fade from alpha 0. Update then moves the fader alpha by elapsed time
 * and switches state at each end of the range.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUChapterBegin : NUDialog<NUChapterBegin>
{
	#region Inspector attached objects
	public Text chapterText;
	public Text welcomeText;
	public Image welcomeImage;
	public CanvasGroup fader;
	#endregion

	public float fadeSpeed = 2f;
	private Action _doOnScreen;
	private Action _doOnExit;
	private State _state;

	/// <summary>
	/// A close request starts the fade-out; the base close runs from Update only once alpha drops
	/// below 0.
	/// </summary>
	public override void OnCloseAction()
	{
		_state = State.FadingOut;
	}

	public void Show(string chapterText, string welcomeText, Sprite welcomeImage, ESoundUI welcomeSound, Action doOnScreen = null, Action doOnExit = null)
	{
		this.chapterText.text = chapterText;
		this.welcomeText.text = welcomeText;
		this.welcomeImage.sprite = welcomeImage;
		this.welcomeImage.gameObject.SetActive(this.welcomeImage.sprite != null);
		_doOnScreen = doOnScreen;
		_doOnExit = doOnExit;

		Game.soundManager.Play(welcomeSound);

		_movable = false;
		_showPanel = false;
		Show(true);
		fader.alpha = 0;
		_state = State.FadingIn;
	}

	[UsedImplicitly]
	void Update()
	{
		if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space))
		{
			if (_state == State.Normal)
			{
				_state = State.FadingOut;
			}
		}

		if (_state == State.Normal || _state == State.Black)
		{
			return;
		}

		// At fadeSpeed 2 a full fade takes about half a second; a close during fade-in reverses
		// from the current alpha.
		int sign = _state == State.FadingIn ? 1 : -1;

		float alpha = fader.alpha;
		alpha += (Game.RealDeltaTime * sign * fadeSpeed);
		if (alpha > 1f)
		{
			alpha = 1;
			_state = State.Normal;

			if (_doOnScreen != null)
				_doOnScreen();
		}
		else if (alpha < 0f)
		{
			alpha = 0;
			_state = State.Black;
			base.OnCloseAction();

			if (_doOnExit != null)
				_doOnExit();
		}

		fader.alpha = alpha;
	}

	enum State
	{
		Black,
		FadingIn,
		Normal,
		FadingOut
	}
}
