/*
 * Binds a Unity UI button to an IActionPanelCommand and keeps the button's visuals in step with
 * that command every frame. Init must run first: it stores the command, adds a tooltip component
 * once, wires the click listener, and copies colours, sprites and fill from the options and the
 * command. Update then polls the command's enabled, locked, active, text and fill values, and
 * writes to Unity components only when a value differs from the cached one. A click runs the
 * command and then raises OnClick. Reset clears the command and the subscribers so the button can
 * be bound again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ActionButton : MonoBehaviour
{
    public Button button;
    public Image mainSprite;
    public Image background;
    public Image foreground;
    public Image overground;
    public Image lockImage;
    public Text textValue;
    /// <summary>
    /// Null until Init runs and again after Reset; while it is null, Update and OnButtonClick do
    /// nothing.
    /// </summary>
    private IActionPanelCommand _command;
    /// <summary>
    /// Created on the first Init and reused on later calls, so binding the button again does not
    /// stack tooltip components.
    /// </summary>
    private NUToolTip _tooltip;

    private Color _enabledBackgroundColor;
    private Color _disabledBackgroundColor;

    /// <summary>
    /// Cached "disabled look" flag and fill value, so Update writes the colour or fill only when it
    /// changes.
    /// </summary>
    private bool _prevState;
    private float _prevFillAmount;

    public event Action OnClick;

    public void Init (IActionPanelCommand actionCommand, ActionButtonOptions options)
    {
        _command = actionCommand;

        if (_tooltip == null)
        {
            _tooltip = this.gameObject.AddComponent<NUToolTip>();
        }

        _tooltip.text = actionCommand.TooltipText;
        _tooltip.isLocalized = true;
        _tooltip.setPointAtEndOfString = false;

        // Removing listeners first keeps repeated Init calls from running the command more than
        // once per click.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnButtonClick);

        if (background != null)
        {
            var backgroundColor = options.backgroundColor;
            background.color = backgroundColor;
            _enabledBackgroundColor = backgroundColor;

            _disabledBackgroundColor = options.disabledBackgroundColor;
            // The disabled colour applies only when the command is both not enabled and not
            // active; an ability that is running but cannot be used keeps the enabled colour.
            var backgroundState = !_command.IsEnabled && !_command.IsActive;
            _prevState = backgroundState;

            background.color = backgroundState ? _disabledBackgroundColor : _enabledBackgroundColor;
            background.gameObject.SetActive(options.isBackgroundEnabled);

            if (options.backgroundSprite != null)
            {
                background.sprite = options.backgroundSprite;
            }
        }


        if (foreground != null)
        {
            foreground.fillMethod = options.fillMethod;
            if (foreground.fillMethod == Image.FillMethod.Radial360)
            {
                // In Unity's Origin360 values, 2 is Top, so the radial fill starts at the top.
                foreground.fillOrigin = 2;
            }
            foreground.color = options.foregroundColor;
            var fillAmount = _command.FillAmount;
            foreground.fillAmount = fillAmount;
            _prevFillAmount = fillAmount;
        }

        if (actionCommand.Icon != null)
        {
            mainSprite.sprite = actionCommand.Icon;
            if (options.setMainIconColor)
            {
                mainSprite.color = options.mainIconColor;
            }
            mainSprite.enabled = true;
        }
        else
        {
            mainSprite.enabled = false;
        }

        if (options.isCancelCommand && overground != null)
        {
            overground.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        if (_command != null)
        {
            // Locked overrides enabled: a locked command leaves the button non-interactable even
            // while it is enabled.
            var commandState = _command.IsEnabled && !_command.IsLocked;

            if (button.interactable != commandState)
            {
                button.interactable = commandState;
            }

            if (textValue != null)
            {
                // An empty TextValue hides the label instead of showing a blank one; the base
                // command returns empty, so buttons without counters show no text.
                if (_command.TextValue != string.Empty)
                {
                    textValue.text = _command.TextValue;

                    if (!textValue.gameObject.activeSelf)
                        textValue.gameObject.SetActive(true);
                }
                else
                {
                    if (textValue.gameObject.activeSelf)
                        textValue.gameObject.SetActive(false);
                }
            }

            // Fill is rewritten only when MathHelper reports that it differs from the cached
            // value.
            if (foreground != null && MathHelper.AreFloatsNotEqual(_prevFillAmount, _command.FillAmount))
            {
                foreground.fillAmount = _command.FillAmount;
                _prevFillAmount = _command.FillAmount;
            }

            if (lockImage != null)
            {
                if(lockImage.gameObject.activeSelf != _command.IsLocked)
                    lockImage.gameObject.SetActive(_command.IsLocked);
            }

            var backgroundState = !_command.IsEnabled && !_command.IsActive;

            if (backgroundState != _prevState)
            {
                _prevState = backgroundState;
                if (background != null)
                    background.color = backgroundState ? _disabledBackgroundColor : _enabledBackgroundColor;
            }
        }
    }

    protected void OnButtonClick()
    {
        if (_command != null)
        {
            _command.Execute();

            // Subscribers run after Execute, so they see any state the command changed.
            if (OnClick != null)
            {
                OnClick();
            }
        }
    }

    /// <summary>
    /// The Unity click listener stays attached; with _command null, a click does nothing until Init
    /// binds a new command.
    /// </summary>
    public void Reset()
    {
        _command = null;
        OnClick = null;

        if (overground != null)
        {
            overground.gameObject.SetActive(false);
        }
    }
}
