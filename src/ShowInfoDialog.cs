/*
 * On Start, builds a message from the inspector-set caption, text, button text, header and
 * countdown flag, localizing all of them except the header, and queues it in the UI manager's
 * message pool.
 */
using UnityEngine;
using JetBrains.Annotations;

public class ShowInfoDialog : MonoBehaviour
{
	public string   caption;
	[Multiline] public string text;
	public string   header;
	public bool     countdown;
    public string buttonText = "Continue";

    [UsedImplicitly]
    void Start()
    {
        // If the UI manager is not alive, nothing is queued, and since Start runs only once the
        // dialog is never shown.
        if (UIManager.IsAlive)
        {
            var message = new Message();
            message.caption = caption.Localize(ELCategory.UGUI);
            message.text = new System.Collections.Generic.List<string> { text.Localize(ELCategory.UGUI) };
            message.buttonYesText = buttonText.Localize(ELCategory.GameLogic);
            message.header = header;
            message.countdownAfter = countdown;

            UIManager.messagePool.AddMessage(message);
        }
    }
}
