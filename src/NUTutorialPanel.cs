/*
 * A non-modal tutorial dialog with no background. LoadTutorial stops and destroys the previously
 * instantiated action manager before instantiating the new one, so only one tutorial runs at a
 * time. While active, Update moves the panel to the last sibling each frame so it draws above its
 * siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUTutorialPanel : NUDialog<NUTutorialPanel>
{
    public Button skipButton;

    private ActionManager _previousManager;

    protected override DialogCustomize Customize()
    {
        DialogCustomize c = new DialogCustomize(string.Empty);
        c.showBG = false;
        c.modal = false;
        return c;
    }

    public void LoadTutorial(ActionManager actionManager)
    {
        if (_previousManager != null)
        {
            _previousManager.StopCurrentAction();
            Destroy(_previousManager);
        }

        _previousManager = Instantiate(actionManager);
    }

    private void Update()
    {
        if (gameObject.activeSelf)
            gameObject.transform.SetAsLastSibling();
    }
}
