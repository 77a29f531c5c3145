/*
 * Builds and maintains an on-screen action panel for one selected person: a main ability button, a
 * row of interaction buttons and a belt row of consumable items, along with turret commands that
 * can appear in that row. Show stores the actor and offset, then rebuilds the main button, the
 * interactions and the belt in that order. SetActionCommand and ForceRebuild re-run Show with the
 * stored actor. While a command is pending, such as a turret attack after its first click, the
 * panel shows only a cancel button, and Cancel passes null back to restore the normal layout.
 * Prepare subscribes to character deaths so the panel hides when the shown actor dies, and
 * OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Action = System.Action;

public class NUActionPanelView : NUBaseObject
{
    /// <summary>
    /// The prefab at this resource path must carry an NUActionPanelView component on its root
    /// object, because Create returns that component.
    /// </summary>
    private const string PrefabPath = "Database/System/DialogSystem/NUActionPanelView";

    /// <summary>
    /// Returns null when the prefab fails to load; otherwise it clones it under UIManager's NURoot,
    /// keeping world position while reparenting, then resets scale to one and position to the world
    /// origin.
    /// </summary>
    public static NUActionPanelView Create()
    {
        var prefab = Preloader.LoadGameObject(PrefabPath, false);

        if (prefab != null)
        {
            var view = Instantiate(prefab);
            view.transform.SetParent(UIManager.instance.NURoot, true);
            view.transform.localScale = Vector3.one;
            view.transform.position = Vector3.zero;
            return view.transform.GetComponent<NUActionPanelView>();
        }

        return null;
    }

    /// <summary>
    /// Person whose panel is shown; null while hidden. Show sets it, and Hide and OnDestroy clear
    /// it.
    /// </summary>
    private PersonController _actor;
    /// <summary>
    /// Offset last passed to Show, which ForceRebuild reuses so a rebuild keeps the panel in place.
    /// </summary>
    private Vector3 _offset;

    public GameObject consumableHolder;
    public GameObject interactableTemplate;
    public GameObject potionTemplate;
    public Sprite consumablePanel;

    public Transform beltStartPart;
    public Transform beltEndPart;

    public ActionButton headActionButton;
    public ActionButton mainActionButton;

    public Color actionButtonForegroundColor;

    public Color abilityForegroundColor;
    public Color abilityDisabledBackgroundColor;

    /// <summary>
    /// Pending command. When it is non-null, the main slot becomes a cancel button and both the
    /// interaction and belt rows stay empty.
    /// </summary>
    private IActionPanelCommand _currentCommand;

    /// <summary>
    /// These lists own the cloned buttons so the Clear methods can destroy them before each
    /// rebuild; headActionButton belongs to the prefab and is reused instead of listed.
    /// </summary>
    readonly List<ActionButton> _beltButtons = new List<ActionButton>();
    readonly List<ActionButton> _interactionButtons = new List<ActionButton>();

    /// <summary>
    /// Hide also clears actor and command here, so the panel starts empty and inactive.
    /// </summary>
    public void Prepare()
    {
        if (CharacterManager.instance != null)
        {
            CharacterManager.instance.OnCharacterKilled += OnPersonRemove;
            Hide();
        }
    }

    /// <summary>
    /// Only acts when the actor is the person currently shown, so a call made for another person
    /// changes nothing; a null command restores the normal layout.
    /// </summary>
    public void SetActionCommand(PersonController actor, IActionPanelCommand command)
    {
        if (_actor == actor)
        {
            _currentCommand = command;
            ForceRebuild();
        }

    }

    /// <summary>
    /// A different actor drops the pending command because it belonged to the previous person,
    /// while re-showing the same actor keeps it.
    /// </summary>
    public void Show(PersonController actor, Vector3 offset)
    {
        if (_actor != null && _actor != actor)
        {            
            _currentCommand = null;
        }

        _actor = actor;
        _offset = offset;

        gameObject.transform.position = offset;
        Show();
        FillMainActionButton();
        RebuildInteractable();
        RebuildConsumable();
        // Puts the panel one sibling index before the character panel and copies that panel's
        // scale so both match on screen.
        var characterPanelTransform = UIManager.instance.CharacterPanel.GetComponent<RectTransform>();
        transform.SetSiblingIndex(characterPanelTransform.GetSiblingIndex() - 1);
        transform.localScale = characterPanelTransform.transform.localScale;
    }

    /// <summary>
    /// Does nothing while hidden (no actor); otherwise it rebuilds everything from the stored actor
    /// and offset.
    /// </summary>
    public void ForceRebuild()
    {
        if (_actor != null)
        {
            Show(_actor, _offset);
        }

    }

    /// <summary>
    /// Destroys the previous belt buttons and hides both belt end pieces, then stops if a command
    /// is pending; otherwise it adds one button per filled belt holder.
    /// </summary>
    void RebuildConsumable()
    {
        ClearConsumable();

        // The end pieces are turned back on only when an item is found, so an empty belt shows no
        // frame.
        beltStartPart.gameObject.SetActive(false);
        beltEndPart.gameObject.SetActive(false);

        if (_currentCommand != null) return;
        if (_actor.Model.Belt.Holders != null)
        {
            for (int i = 0; i < _actor.Model.Belt.Holders.Length; i++)
            {
                // Empty holders are skipped, so holders [potion, empty, grenade] give two buttons.
                var item = _actor.Model.Belt[i].Current;
                if (item != null)
                {
                    beltStartPart.gameObject.SetActive(true);

                    // The clone is parented to the template's parent so it lands in the same
                    // layout as the template.
                    var n = Instantiate(potionTemplate);
                    n.transform.SetParent(potionTemplate.transform.parent);
                    n.transform.localScale = Vector3.one;
                    var toolTip = n.GetComponent<NUToolTip>();

                    var view = n.GetComponent<ActionButton>();

                    // Kept for item types other than potion and throwable, or when the item lacks
                    // the matching interface; the button is still shown with this command.
                    IActionPanelCommand actionCommand = new EmptyCommand();

                    // Tooltip text is the name, the description and the full stats, each on its
                    // own line; they are localized here, so isLocalized is set.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(item.Name.Localize(ELCategory.Items));
                    sb.Append(Environment.NewLine);
                    sb.Append(item.Description.Localize(ELCategory.Items));
                    sb.Append(Environment.NewLine);
                    sb.Append(ItemHelper.GetFullDescription(item, ": ", " "));

                    toolTip.text = sb.ToString();
                    toolTip.isLocalized = true;

                    switch (item.Type)
                    {
                        case EItemType.Potion:
                            var consumable = item as IConsumable;
                            if (consumable != null)
                            {
                                actionCommand = new ConsumeCommand(consumable);
                            }

                            break;

                        case EItemType.ThrowableItem:
                            var throwable = item as IThrowable;
                            if (throwable != null)
                            {
                                actionCommand = new ThrowCommand(throwable);
                            }

                            break;

                        default:
                            Debug.LogWarning("Can't create command for item with type " + _actor.Model.Belt[i].Current.Type);
                            break;
                    }

					actionCommand.SetActor(_actor);

					var options = new ActionButtonOptions { 
						setMainIconColor = false
					};

					view.Init(actionCommand, options);
                    // Rebuilds the belt after each click so the row follows the belt's contents
                    // after use.
                    view.button.onClick.AddListener(RebuildConsumable);

                    view.GetComponent<Image>().sprite = consumablePanel;

                    // Moving the end piece to last sibling on each item keeps it after the newest
                    // button.
                    beltEndPart.gameObject.SetActive(true);
                    beltEndPart.transform.SetAsLastSibling();
                    _beltButtons.Add(view);
                    n.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// The main slot holds either a cancel button for the pending command or the actor's main
    /// ability, drawn with a radial fill and a background taken from the ability's skill kind.
    /// </summary>
    void FillMainActionButton()
    {
        ClearMainButton();

        if (_currentCommand != null)
        {
			var options = new ActionButtonOptions {
				mainIconColor = Color.black,
				setMainIconColor = true,
				isCancelCommand = true,
                isBackgroundEnabled = false,
                disabledBackgroundColor = abilityDisabledBackgroundColor
			};

			// The cancel command wraps the pending one; its options mark it as a cancel button
			// with no background.
			var cancelCommand = new CancelCommand(_currentCommand);
            cancelCommand.SetActor(_actor);

            mainActionButton.Init(cancelCommand, options);
        } else {
            var ability = _actor.Model.MainAbility;
            var spriteInfo = SpecialModifiersSkills.Context.GetSkillSpriteByType(_actor.Model.AbilitySkillKind);

            var options = new ActionButtonOptions {
                mainIconColor = Color.black,
                setMainIconColor = true,
                fillMethod = Image.FillMethod.Radial360,
                foregroundColor = abilityForegroundColor,
                isBackgroundEnabled = true,
                backgroundSprite = spriteInfo.abilityBackSprite,
                backgroundColor = SpecialModifiersSkills.Context.GetColorBySkillType( _actor.Model.AbilitySkillKind ),
                disabledBackgroundColor = abilityDisabledBackgroundColor
            };

            var abilityCommand = new UseAbilityCommand(ability);
            abilityCommand.SetActor(_actor);

            mainActionButton.Init(abilityCommand, options);
        }
    }

    void ClearMainButton()
    {
        mainActionButton.Reset();
    }

    /// <summary>
    /// Adds no interactions while a command is pending. A person whose model has a turret gets that
    /// turret's commands, plus a detach button only when the controlled turret is that same turret;
    /// anyone else gets the fixed list below.
    /// </summary>
    void RebuildInteractable()
    {
        ClearInteractable();
        if (_currentCommand == null)
        {
            if (_actor.Model.Turret != null)
            {
                // These commands come from the turret model, so SetActor rebinds each one to the
                // current actor on every rebuild.
                for (int i = 0; i < _actor.Model.Turret.ActionCommands.Count; i++)
                {
                    var command = _actor.Model.Turret.ActionCommands[i];
                    command.SetActor(_actor);
                    AddActionButton(command);
                }

                if (_actor.ControlledTurret != null && _actor.ControlledTurret.Model == _actor.Model.Turret)
                {
                    var detachCommand = new DetachTurretCommand(_actor.ControlledTurret);
                    detachCommand.SetActor(_actor);
                    AddActionButton(detachCommand);
                }
            }
            else
            {
                var attackCommand = new AttackCommand();
                attackCommand.SetActor(_actor);
                AddActionButton(attackCommand);

                var meleeAttackCommand = new MeleeAttackCommand();
                meleeAttackCommand.SetActor(_actor);
                AddActionButton(meleeAttackCommand);

                var enableReloadCommandButton = SpecialModifiersWeapon.Context.enableReloadCommandButton;
                // Reload appears only when globally enabled and the ranged weapon's base magazine
                // exceeds one, so a base magazine of 1 gives no button.
                if (enableReloadCommandButton &&_actor.Model.RangedWeapon != null && _actor.Model.RangedWeapon.BaseMagazineSize > 1)
                {
                    var reloadCommand = new WeaponReloadCommand(_actor.Model.RangedWeapon);
                    reloadCommand.SetActor(_actor);
                    AddActionButton(reloadCommand);
                }

                var extinguishCommand = new ExtinguishCommand();
                extinguishCommand.SetActor(_actor);
                AddActionButton(extinguishCommand);

                // Repair and heal are offered only when the matching skill level is above zero.
                if (_actor.Model.FixSkill.SkillLevel > 0)
                {
                    var repairCommand = new RepairCommand();
                    repairCommand.SetActor(_actor);
                    AddActionButton(repairCommand);
                }

                if (_actor.Model.HealSkill.SkillLevel > 0)
                {
                    var healCommand = new CharacterHealCommand();
                    healCommand.SetActor(_actor);
                    AddActionButton(healCommand);
                }
                
                var driveCommand = new DriveCommand();
                driveCommand.SetActor(_actor);
                AddActionButton(driveCommand);
            }
        }
    }

    /// <summary>
    /// The first command goes into the fixed head button, whose active state marks the slot as
    /// taken; later commands get cloned template buttons tracked in _interactionButtons.
    /// </summary>
    void AddActionButton(IActionPanelCommand command, Action onComplete = null)
    {
		var options = new ActionButtonOptions {
			mainIconColor = Color.black,
			setMainIconColor = true,
			fillMethod = Image.FillMethod.Horizontal,
            foregroundColor = actionButtonForegroundColor
		};

		if (!headActionButton.gameObject.activeSelf)
        {
            headActionButton.Init(command, options);
            if (onComplete != null)
            {
                headActionButton.OnClick += onComplete;
            }
            headActionButton.gameObject.SetActive(true);
        }
        else
        {
            var actionButtonGO = Instantiate(interactableTemplate);
            actionButtonGO.transform.SetParent(interactableTemplate.transform.parent);
            actionButtonGO.transform.localScale = Vector3.one;
            var actionButton = actionButtonGO.GetComponent<ActionButton>();

            actionButton.Init(command, options);
            _interactionButtons.Add(actionButton);
            if (onComplete != null)
            {
                actionButton.OnClick += onComplete;
            }

            actionButtonGO.gameObject.SetActive(true);
        }
    }

    void ClearConsumable()
    {
        for (int i = 0; i < _beltButtons.Count; i++)
        {
            Destroy(_beltButtons[i].gameObject);
        }
        _beltButtons.Clear();
    }

    /// <summary>
    /// The head button is reset and deactivated rather than destroyed because it belongs to the
    /// prefab; it becomes free for the next AddActionButton.
    /// </summary>
    void ClearInteractable()
    {
        if (headActionButton.gameObject.activeSelf)
        {
            headActionButton.Reset();
            headActionButton.gameObject.SetActive(false);
        }

        for (int i = 0; i < _interactionButtons.Count; i++)
        {
            Destroy(_interactionButtons[i].gameObject);
        }
        _interactionButtons.Clear();
    }

    /// <summary>
    /// Reacts only when the killed character is the shown actor's model: it resets the selection
    /// and action visitors, clears the selection's actor and hides the panel.
    /// </summary>
    void OnPersonRemove(Character character)
    {
        if (_actor != null && _actor.Model != null && _actor.Model == character)
        {
            SelectionVisitorHolder.ResetToDefault();
            SelectionVisitorHolder.CurrentSelectionVisitor.Actor = null;
            ActionVisitorHolder.ResetToDefault();
            Hide();
        }
    }

    /// <summary>
    /// Clears the belt buttons, the pending command and the actor; interaction and main buttons are
    /// left until the next Show rebuilds them.
    /// </summary>
    public void Hide()
    {
        ClearConsumable();
        _currentCommand = null;
        _actor = null;
        Show(false);
    }

    /// <summary>
    /// Unsubscribes so the character manager stops calling this view once it is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        if (CharacterManager.instance != null)
        {
            CharacterManager.instance.OnCharacterKilled -= OnPersonRemove;
        }
        _actor = null;
    }

    /// <summary>
    /// Changes the active state only when it differs from the requested one.
    /// </summary>
    public override void Show(bool showState = true)
    {
        if (gameObject.activeSelf != showState)
        {
            gameObject.SetActive(showState);
        }
    }
}

/// <summary>
/// Always enabled and shows the exit icon.
/// </summary>
public class AttachTurretCommand : BaseActionPanelCommand
{
    public AttachTurretCommand()
    {
    }

    public override void Execute()
    {
    }

    public override bool IsEnabled
    {
        get
        {
            return true;
        }
    }

    public override Sprite Icon
    {
        get
        {
            return SpecialModifiersGUI.Context.exitActionButtonIcon;
        }
    }
}

/// <summary>
/// Detaches the bound person from the given turret controller and selects that person again;
/// SetActor must run before Execute so _person is set.
/// </summary>
public class DetachTurretCommand : BaseActionPanelCommand
{
    PersonController _person;
    readonly TurretController _turret;

    public DetachTurretCommand(TurretController turret)
    {
        _turret = turret;
    }

    public override string TooltipText
    {
        get
        {
            return "Turret exit button tooltip".Localize(ELCategory.Tooltip);
        }
    }

    /// <summary>
    /// Detach runs first, then both visitors go back to default, then the person is selected, so
    /// the restored default selection visitor is the one that receives the person.
    /// </summary>
    public override void Execute()
    {
        _turret.Detach(_person);
        SelectionVisitorHolder.ResetToDefault();
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.CurrentSelectionVisitor.Select(_person, true);
    }

    public override bool IsEnabled
    {
        get
        {
            return true;
        }
    }

    public override void SetActor(PersonController actor)
    {
        _person = actor;
    }

    public override Sprite Icon
    {
        get
        {
            return SpecialModifiersGUI.Context.exitActionButtonIcon;
        }
    }
}

/// <summary>
/// Attacking takes two steps: the first Execute makes this the panel's pending command and installs
/// attack selection and action visitors, and later Execute calls do nothing while that selection
/// visitor is still current.
/// </summary>
public class TurretAttackCommand : BaseActionPanelCommand
{
    public readonly Turret turret;
    PersonController _person;

    public TurretAttackCommand(Turret controlledTurrer)
    {
        turret = controlledTurrer;
    }

    public override void Execute()
    {
        if (_person != null)
        {
            var attackSelectionVisitor = SelectionVisitorProvider.GetSelectionVisitor(_person, this);
            if (SelectionVisitorHolder.CurrentSelectionVisitor != attackSelectionVisitor)
            {
                // первое нажатие на кнопку атаки, для отображения своего(иного) дизайна курсора
                UIManager.instance.ActionPanelView.SetActionCommand(_person, this);
                SelectionVisitorHolder.SetSelectionVisitor(attackSelectionVisitor);
                ActionVisitorHolder.SetActionVisitor(ActionVisitorProvider.GetActionVisitor(_person, this));
            }
        }
    }

    public override string TooltipText
    {
        get
        {
            return "Turret shoot button tooltip".Localize(ELCategory.Tooltip);
        }
    }

    public override bool IsEnabled
    {
        get
        {
            return true;
        }
    }

    public override void SetActor(PersonController actor)
    {
        _person = actor;
    }

    public override Sprite Icon
    {
        get
        {
            return SpecialModifiersGUI.Context.attackActionButtonIcon;
        }
    }

    /// <summary>
    /// Undoes the first Execute: null restores the panel's normal layout, the visitors return to
    /// default and the person is selected again.
    /// </summary>
    public override void Cancel()
    {
        UIManager.instance.ActionPanelView.SetActionCommand(_person, null);
        SelectionVisitorHolder.ResetToDefault();
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.CurrentSelectionVisitor.Select(_person, true);
    }
}

public class TurretReloadCommand : BaseActionPanelCommand
{
    readonly Turret _turret;

    public TurretReloadCommand(Turret turret)
    {
        _turret = turret;
    }

    public override void Execute()
    {
        _turret.Weapon.ForceReload();
    }

    public override string TooltipText
    {
        get
        {
            return "Turret reload button tooltip".Localize(ELCategory.Tooltip);
        }
    }

    /// <summary>
    /// Enabled only when the weapon needs a reload, has bullets left in total and ReloadTime is at
    /// or below zero.
    /// </summary>
    public override bool IsEnabled
    {
        get
        {
            return _turret.Weapon.NeedReload && _turret.Weapon.TotalBullets > 0 && _turret.Weapon.ReloadTime <= 0;
        }
    }

    public override Sprite Icon
    {
        get
        {
            return SpecialModifiersGUI.Context.reloadActionButtonIcon;
        }
    }

    /// <summary>
    /// Shows magazine over total bullets, e.g. 3 and 40 give "3/40".
    /// </summary>
    public override string TextValue
    {
        get
        {
            return _turret.Weapon.MagazineSize + "/" + _turret.Weapon.TotalBullets;
        }
    }

    /// <summary>
    /// Current magazine divided by base magazine, e.g. 3 of 12 gives 0.25.
    /// </summary>
    public override float FillAmount
    {
        get
        {
            return (float)_turret.Weapon.MagazineSize / _turret.Weapon.BaseMagazineSize;
        }
    }
}

public class TurretStopCommand : BaseActionPanelCommand
{
    readonly Turret _turret;

    public TurretStopCommand(Turret turret)
    {
        _turret = turret;
    }

	/// <summary>
	/// Clears the target only if one is set, which matches IsEnabled.
	/// </summary>
	public override void Execute()
	{
        if (_turret != null && _turret.ActualTarget != null)
        {
            _turret.ActualTarget = null;
        }
	}

    public override bool IsEnabled
    {
        get
        {
            return _turret.ActualTarget != null;
        }
    }

    public override Sprite Icon
    {
        get
        {
            return SpecialModifiersGUI.Context.stopAnyActionButtonIcon;
        }
    }
}
