/*
 * A pause panel. Create loads its prefab by resource path and parents it under the UI root. Show
 * changes the active state only when it differs, and SetText writes the label if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class NuPausePanel : NUBaseObject {

    public Text txt;
    public GameObject mainPanel, countdownPanel;
    public Text countdownText;

    public static NuPausePanel Create()
    {
        var pause = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/NUPanelPause");

        var go = Instantiate(pause);
        go.transform.SetParent(UIManager.instance.NURoot, false);
        return go.GetComponent<NuPausePanel>();
    }

    public override void Show(bool showState = true)
    {
        if (gameObject.activeSelf != showState)
            gameObject.SetActive(showState);
    }

    public void SetText(string text)
    {
        if (txt != null)
            txt.text = text;
    }
}
