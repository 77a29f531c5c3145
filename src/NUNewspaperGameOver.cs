/*
 * Shows the end-of-game newspaper. It fades in through the fader group, waits for a click, Escape
 * or Space, and fades out. At zero alpha it closes, restores sound, and then either starts DLC1 or
 * shows the credits. _state moves from Black to FadingIn, then Normal, then FadingOut, and back to
 * Black.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class NUNewspaperGameOver : NUDialog<NUNewspaperGameOver>
{
	public Text txtDate;
	public Text txtPrice;
	public Text txtHeader;
	public Text txtContent1;
	public Text txtContent2;
	public Image mainImage;
	public CanvasGroup fader;
	
	enum State
	{
		Black,
		FadingIn,
		Normal,
		FadingOut
	}
	
	State _state;

	/// <summary>
	/// Alpha change per second of real time; at 2 a full fade takes half a second.
	/// </summary>
	public float fadeSpeed = 2f;

	protected override DialogCustomize Customize()
	{
		var res = new DialogCustomize(string.Empty);
		res.showBG = false;
		return res;
	}

	/// <summary>
	/// Closing only starts the fade-out; the dialog actually closes in Update when alpha reaches 0.
	/// </summary>
	public override void OnCloseAction()
	{
		_state = State.FadingOut;
	}

	public void Show()
	{
		Game.soundManager.Play(ESoundUI.Newspaper);
		_movable = false;
		UpdateData();
		Show(true);
		fader.alpha = 0;
		_state = State.FadingIn;
	}

	/// <summary>
	/// Content depends on GameProgress; any other value logs an error and leaves the previous texts
	/// in place.
	/// </summary>
	void UpdateData()
	{
		var db = SpecialModifiersGUI.Context;

		txtPrice.text = db.newsPrice.Localize();
		txtDate.text = UIHelper.DateToString(Game.timeLine.Date);
		if (Game.Instance.GameProgress == EGameProgress.CampaignWon)
		{
			mainImage.sprite = db.newsImage;
			txtHeader.text = db.newsHeader.Localize();
			txtContent1.text = db.newsContent1.Localize();
			txtContent2.text = db.newsContent2.Localize();
		}
		else if (Game.Instance.GameProgress == EGameProgress.DLC1Won)
		{
			mainImage.sprite = db.newsImageDLC1;
			txtHeader.text = db.newsHeaderDLC1.Localize(ELCategory.DLC1);
			txtContent1.text = db.newsContent1DLC1.Localize(ELCategory.DLC1);
			txtContent2.text = db.newsContent2DLC1.Localize(ELCategory.DLC1);
		}
		else
		{
			Debug.LogError("Invalid game progress");
		}
	}

	[UsedImplicitlyAttribute]
	void Update()
	{
		if (Input.GetMouseButtonDown(0) || //left click
			Input.GetKeyDown(KeyCode.Escape) ||
			Input.GetKeyDown(KeyCode.Space))
		{
			// Input is ignored during fades, so a click cannot cut a fade-in short.
			if (_state == State.Normal)
				_state = State.FadingOut;
		}

		if (_state == State.Normal || _state == State.Black)
			return;

		// For example, a RealDeltaTime of 0.1 at speed 2 moves alpha by 0.2 in that frame.
		var dir = _state == State.FadingIn ? 1 : -1;
		var value = fader.alpha;
		value += Game.RealDeltaTime*dir*fadeSpeed;
		
		// Overshoot is clamped, and the state ends the fade.
		if (value > 1f)
		{
			value = 1f;
			_state = State.Normal;
		}
		else if (value < 0f)
		{
			value = 0f;
			_state = State.Black;
			// Closing and the follow-up branch run only once, because the state becomes Black and
			// Update then returns early.
			base.OnCloseAction();

			UIManager.instance.GameOverDialog.RestoreSoundOn();
			
			// Only a won campaign with DLC1 enabled leads into DLC1, saved in town; every other
			// case pauses sound and shows the credits.
			if (Game.Instance.GameProgress == EGameProgress.CampaignWon &&
				SpecialModifiers.Context.enableDLC1)
			{
				Game.StartDLC1();
				Game.SaveInTown();
				NUDimmer.FadeIn(0.1f);
				Debug.Log("DLC1 started");
			}
			else
			{
				Game.soundManager.PauseAll();
				NUCreditsOver.Show();
			}
		}

		fader.alpha = value;
	}
}
