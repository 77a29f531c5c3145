/*
 * Pooled UI cell that shows one teammate ability slot in one of three looks. Set paints it from
 * the slot type: an Active slot with a skill gets the skill's sprites and group colour, a weapon
 * warning, a built tooltip and a click handler that makes this skill the character's ability;
 * Enabled and Disabled slots get the locked look. Awake must run before Set, since it records the
 * default colours and sprite that the Active look restores after a locked look has overwritten
 * them. OnGet and OnRetain park the cell on and off screen for the pool.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TeammateAbilityItem : MonoBehaviour, IPoolable
{
    /// <summary>
    /// The {WeaponType} token is swapped for the localized, highlighted requirement text after the
    /// whole sentence is localized.
    /// </summary>
    public const string AbilityRestrictionText = "This ability requires {WeaponType} in the hand";

    public Image icon;
    public Image imgBg;
    public Image mainBg;
    public Color enabledItemColor;
    public Color disabledItemColor;
    public Color disabledIconItemColor;
    private Color _bgDefaultColor;
    private Color _iconDefaultColor;
    public Sprite disabledBack;
    public Sprite openItemSprite;
    public Sprite lockItemSprite;
    public GameObject abilityWarningPanel;
    public Button abilitySelectionButton;
    public Sprite selectionActive;
    public Sprite selectionEnabled;
    public Sprite selectionDisabled;
    private Sprite _bgDefaultSprite;
    public Image selectionIcon;
    public NUToolTip abilityTooltip;

    /// <summary>
    /// Read by the click handler at click time, not captured from Set, so a later Set to Disabled
    /// blocks a handler left over from an Active state.
    /// </summary>
    private ESkillItemType _itemType;

    /// <summary>
    /// Runs once before any Set, capturing the prefab's colours and sprite for the Active look to
    /// restore.
    /// </summary>
    void Awake()
    {
        _bgDefaultColor = mainBg.color;
        _iconDefaultColor = icon.color;
        _bgDefaultSprite = mainBg.sprite;
    }

    public void Set(Person person, ICommonSkill skill, Action onAbilitySelect, ESkillItemType itemType, int slotIndex)
    {
        _itemType = itemType;
        switch (_itemType)
        {
            case ESkillItemType.Active:
                // A null skill changes nothing, so the cell keeps whatever look it had before.
                if (skill != null)
                {
                    SpecialModifiersSkillsContext.SkillSprite skillSprite =
                        SpecialModifiersSkills.Context.GetSkillSpriteByType(skill.SkillKind);
                    imgBg.gameObject.SetActive(true);
                    imgBg.color = SpecialModifiersSkills.Context.GetColorBySkillGroup(skill);
                    imgBg.sprite = skillSprite.abilityBackSprite;

                    mainBg.color = _bgDefaultColor;
                    mainBg.sprite = _bgDefaultSprite;

                    icon.gameObject.SetActive(true);
                    icon.color = _iconDefaultColor;
                    icon.sprite = skillSprite.abilitySprite;

                    // Ability weapon warning
                    abilityWarningPanel.gameObject.SetActive(!skill.Ability.IsAllowed(person.character));
                    NUToolTip warningTooltip = abilityWarningPanel.GetComponent<NUToolTip>();
                    // The warning tooltip is optional; without it the panel still shows but
                    // carries no text.
                    if (warningTooltip != null)
                    {
                        string abilityRestriction = AbilityRestrictionText.Localize(ELCategory.Tooltip);
                        string weaponType = skill.Ability.GetRequirementString()
                            .Localize(ELCategory.Tooltip)
                            .SetColor(UIHelper.ClrHighlight);
                        warningTooltip.text = abilityRestriction.Replace("{WeaponType}", weaponType);
                        warningTooltip.isLocalized = true;
                    }

                    // Set ability tooltip
                    if (abilityTooltip != null)
                    {
                        // Builds header, description and current-level stats, then adds next-level
                        // stats when one exists.
                        System.Text.StringBuilder abilityStrBuilder = new System.Text.StringBuilder();
                        abilityStrBuilder.Append(("ABILITY".Localize(ELCategory.Person) + ": ").SetColor(UIHelper.ClrHighlight) + skill.Ability.Name.Localize(ELCategory.Person).SetColor(UIHelper.ClrHighlight));
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(skill.Ability.Description.Localize(ELCategory.Person));
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(("CURRENT LEVEL".Localize(ELCategory.Person) + ": " + skill.SkillLevel).SetColor(UIHelper.ClrHighlight));
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(skill.GetAbilityInfo(skill.SkillLevel).ItemInfoToString());
                        // Next level appears only below the cap: level 2 of max 3 shows level 3,
                        // while level 3 of max 3 stops after the current stats.
                        if (skill.SkillLevel + 1 <= skill.MaxSkillLevel)
                        {
                            abilityStrBuilder.Append(Environment.NewLine);
                            abilityStrBuilder.Append(Environment.NewLine);
                            abilityStrBuilder.Append(("NEXT LEVEL".Localize(ELCategory.Person) + ": " + (skill.SkillLevel + 1)).SetColor(UIHelper.ClrHighlight));
                            abilityStrBuilder.Append(Environment.NewLine);
                            abilityStrBuilder.Append(skill.CompareAbility(skill.SkillLevel, (skill.SkillLevel + 1)).ItemInfoToString());
                        }
                        abilityTooltip.text = abilityStrBuilder.ToString();
                        abilityTooltip.isLocalized = true;
                        abilityTooltip.setPointAtEndOfString = false;
                    }

                    // Set ability selection
                    selectionIcon.sprite = person.character.AbilitySkillKind == skill.SkillKind ? selectionActive : selectionEnabled;
                    // Clearing first keeps repeated Set calls on a reused cell from stacking
                    // handlers.
                    abilitySelectionButton.onClick.RemoveAllListeners();
                    abilitySelectionButton.onClick.AddListener(
                        () => {
                            // Only a teammate's ability can be changed.
                            if (person.IsTeammate && _itemType != ESkillItemType.Disabled)
                            {
                                // Changing is refused during battle with an info dialog, leaving
                                // the ability unchanged.
                                if (Game.IsAction)
                                {
                                    UIManager.instance.InfoDialog.Show("Information".Localize(ELCategory.GameLogic), null, 
                                        "You cannot change character's ability during battle.".Localize(ELCategory.GameLogic), "Continue".Localize(ELCategory.GameLogic), null, null, null);
                                    return;
                                }
                                // Stores the choice on the character, refreshes its portrait, then
                                // lets the caller react through onAbilitySelect if given.
                                person.character.AbilitySkillKind = skill.SkillKind;
                                UIManager.instance.CharacterPanel.UpdatePortrait(person);

                                if (onAbilitySelect != null)
                                {
                                    onAbilitySelect();
                                }
                            }
                        });
                }
                break;
            // Enabled looks like Disabled here and drops any click listener left by an earlier
            // Active state; the click guard itself only blocks Disabled.
            case ESkillItemType.Enabled:
                abilitySelectionButton.onClick.RemoveAllListeners();
                imgBg.gameObject.SetActive(false);
                imgBg.color = disabledItemColor;
                mainBg.color = disabledItemColor;
                mainBg.sprite = disabledBack;
                icon.sprite = lockItemSprite;
                icon.color = disabledIconItemColor;
                selectionIcon.sprite = selectionDisabled;
                abilityWarningPanel.gameObject.SetActive(false);
                abilityTooltip.text = string.Empty;
                abilityTooltip.isLocalized = true;
                break;

            case ESkillItemType.Disabled:
                imgBg.gameObject.SetActive(false);
                imgBg.color = disabledItemColor;
                mainBg.color = disabledItemColor;
                mainBg.sprite = disabledBack;
                icon.sprite = lockItemSprite;
                icon.color = disabledIconItemColor;
                selectionIcon.sprite = selectionDisabled;
                abilityWarningPanel.gameObject.SetActive(false);
                // The slot index is shown as the number of skills needed, so slot 2 reads that 2
                // skills are required.
                string tooltipText = "TEAMMATE_You need {0} skills for additional ability".Localize(ELCategory.Tooltip);
                tooltipText = tooltipText.Replace("{0}", slotIndex.ToString().SetColor(SpecialModifiersWeapon.Context.skillPositiveColor));
                abilityTooltip.text = tooltipText;
                abilityTooltip.isLocalized = true;
                break;

        }
    }

    /// <summary>
    /// Pool hooks: taken cells return to the parent's origin, retained ones are parked far off
    /// screen at (-3000, -3000) instead of being deactivated.
    /// </summary>
    public void OnGet()
    {
        gameObject.transform.localPosition = Vector3.zero;
    }

    public void OnRetain()
    {
        gameObject.transform.localPosition = new Vector3(-3000, -3000);
    }
}
