/*
 * A message box with a caption, an optional header and banner, and up to three buttons. Each part
 * is hidden when its text or sprite is empty. Button presses and closing report to an optional
 * callback: the first argument is true for a button and false for closing the dialog, followed by
 * a MessageBoxResult code. A Message can ask for the game to be paused and resumed once the box
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUInfoDialog : NUDialog<NUInfoDialog> {

	public Text headerText;
	public Text infoText;
	public Image banner;
  public Button yesButton;
  public Text yesButtonText;
  public Button midButton;
  public Text midButtonText;
  public Button noButton;
  public Text noButtonText;

  private DialogResultInt CallBackResult { get; set; }

	public string Header {
		set { headerText.text = value; }
	}

  public string Info
  {
    set { infoText.text = value; }
  }

  /// <summary>
  /// Any button whose text is null or empty stays hidden, so passing only buttonYesText gives a
  /// single-button box.
  /// </summary>
  public void Show(string caption, string header, string info, string buttonYesText, string buttonNoText = null, string buttonMidText = null, DialogResultInt callBackResult = null)
  {
    // Clears leftover countdown and banner state from an earlier message.
    _countdown = false;
    SetBanner(null);

    SetDialogLocalizedCaption(caption);

    bool hasHeader = !string.IsNullOrEmpty(header);
    headerText.text = header;
    headerText.gameObject.SetActive(hasHeader);

    infoText.text = info; 

    bool hasYesButton = !string.IsNullOrEmpty(buttonYesText);
    yesButtonText.text = buttonYesText;
    yesButton.gameObject.SetActive(hasYesButton);

    bool hasNoButton = !string.IsNullOrEmpty(buttonNoText);
    noButtonText.text = buttonNoText;
    noButton.gameObject.SetActive(hasNoButton);

    bool hasMidButton = !string.IsNullOrEmpty(buttonMidText);
    midButtonText.text = buttonMidText;
    midButton.gameObject.SetActive(hasMidButton);

    CallBackResult = callBackResult;

    Show(true);
  }

  bool _countdown;

  public void Show(Message message)
  {
    // Only the first text line and the yes button of the Message are used.
    Show(message.caption, message.header, message.text[0], message.buttonYesText);

    _countdown = message.countdownAfter;

    if (message.banner != null)
      SetBanner(message.banner);
  }

  public override void Show(bool show = true)
  {
    base.Show(show);

    if (!show)              
    {
      // Hiding sets the dialog back to modal.
      _modal = true;

      if (_countdown)
      {
        _countdown = false;               
        // When the message asked for a countdown, the game is paused and resumed with true once
        // the box closes.
        Game.Pause();
        Game.Resume(true);      
      }
    }
    else
    {
      // Moves the dialog to the last sibling so that it draws above the others.
      transform.SetSiblingIndex(transform.parent.childCount - 1);    
    }
  }
  public bool IsModal
  {
    get { return _modal; }
    set { _modal = value; }
  }

  public void SetBanner(Sprite image)
  {
    banner.sprite = image;
    banner.gameObject.SetActive(image != null);
  }

  public void OnButtonYesClicked()
	{
    Show(false);
    // The callback is kept after Yes, unlike No, which clears it.
    if (CallBackResult != null)
		CallBackResult(true, (int)MessageBoxResult.OK);
	}

	public void OnButtonNoClicked()
	{
		Show(false);
		if(CallBackResult != null)
		{
			CallBackResult(true, (int)MessageBoxResult.Cancel);
			CallBackResult = null;
		}
	}

  public void OnButtonMidClicked()
  {
	  // The mid button does not hide the dialog; it only reports the Message result.
	  if(CallBackResult != null)
			CallBackResult(true, (int)MessageBoxResult.Message);
	}
	
  public override void OnCloseAction()
  {
    base.OnCloseAction();

    // Closing reports false with Cancel and clears the callback so it fires only once.
    if (CallBackResult != null)
    {
			CallBackResult(false, (int)MessageBoxResult.Cancel);
      CallBackResult = null;
    }
  }
}
