/*
 * Modal text-entry dialog that reports its result through a DialogResultText callback. It passes
 * (true, entered text) when confirmed by the action button or Enter, and (false, null) when
 * closed. Show fills the caption, the optional header and info lines and the starting text, then
 * focuses the input field.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUGetTextDialog : NUDialog<NUGetTextDialog>
{
    public Text headerText;
    public Text infoText;
    public InputField enterText;
    public Button actionButton;
    public Text actionButtonText;

    private DialogResultText CallBackResult { get; set; }

    /// <summary>
    /// Update sets this when Enter or Return is pressed, so OnInputDone still confirms if it runs
    /// in a later frame than the key press. Show clears it, so a press from an earlier showing does
    /// not confirm new input.
    /// </summary>
    private bool _postponedEnter;

    public string Header
    {
        set
        {
            headerText.text = value;
        }
    }

    public void Show(string caption, string enterTxt, DialogResultText callBackResult, string header = null, string info = null, string buttonText = null)
    {
        SetDialogLocalizedCaption(caption);

        // The header and info lines are hidden when their text is null or empty.
        bool bHasHeaderText = !string.IsNullOrEmpty(header);
        headerText.text = header ?? string.Empty;
        headerText.gameObject.SetActive(bHasHeaderText);

        bool bHasInfoText = !string.IsNullOrEmpty(info);
        infoText.text = info ?? string.Empty;
        infoText.gameObject.SetActive(bHasInfoText);

        enterText.text = enterTxt;
        // A null button text keeps whatever label the button had from its last use.
        if (buttonText != null)
        {
            actionButtonText.text = buttonText;
        }
        CallBackResult = callBackResult;
        _postponedEnter = false;

        Show(true);
        enterText.ActivateInputField();
    }

    public void OnActionButtonClicked()
    {
        // The callback runs before the dialog hides and receives the field's current text.
        if (CallBackResult != null)
        {
            CallBackResult(true, enterText.text);
        }
        Show(false);
    }

    public void OnInputDone(string newText)
    {
        this.enterText.text = newText;
        // Ending the edit without Enter, for example by clicking elsewhere, only stores the text
        // and does not confirm.
        if (_postponedEnter || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            _postponedEnter = false;
            OnActionButtonClicked();
        }
    }

    public override void OnCloseAction()
    {
        if (CallBackResult != null)
        {
            CallBackResult(false, null);
        }
        base.OnCloseAction();
    }

    [UsedImplicitly]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            _postponedEnter = true;
        }
    }
}
