/*
 * Pooled UI cell for one teammate skill slot. Set chooses among three looks: an Active slot shows
 * the skill's level, experience bar, level bar and tooltip; an Enabled slot blinks an open icon
 * and its button opens the skill chooser; a Disabled slot is locked and its tooltip states the
 * intellect needed. Awake records the default colours that the Active and Enabled looks restore
 * after the Disabled look has greyed them. OnGet and OnRetain move the cell on or off screen for
 * the pool.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TeammateSkillItem : MonoBehaviour, IPoolable
{   
    public Image icon;
    public Image imgBg;
    public Image progressBar;
    public Image mainFrame;
    public Image skillsFillBar;
    public Color enabledItemColor;
    public Color disabledItemColor;
    public Color disabledIconItemColor;
    private Color _mainFrameDefaultColor;
    private Color _levelDefaultColor;
    private Color _iconDefaultColor;
    public Button lvlUpButton;
    public Text level;
    public Text progressBarText;
    public Sprite openItemSprite;
    public Sprite lockItemSprite;
    public NUToolTip skillTooltip;

    /// <summary>
    /// Captures the prefab colours once, before any Set greys them.
    /// </summary>
    void Awake()
    {
        _mainFrameDefaultColor = mainFrame.color;
        _levelDefaultColor = level.color;
        _iconDefaultColor = icon.color;
    }

    public void Set(Person person, ICommonSkill skill, ESkillItemType itemType, Action onSkillSelect, int slotIndex)
    {
        // The blinker is optional; every use is null-checked.
        ImageBlinker image = icon.gameObject.GetComponent<ImageBlinker>();
        switch (itemType)
        {
            case ESkillItemType.Active:
                // A null skill leaves the cell as it was.
                if (skill != null)
                {
                    SpecialModifiersSkillsContext.SkillSprite spriteContext = SpecialModifiersSkills.Context.GetSkillSpriteByType(skill.SkillKind);
                    mainFrame.color = _mainFrameDefaultColor;
                    level.color = _levelDefaultColor;
                    icon.color = _iconDefaultColor;
                    imgBg.color = SpecialModifiersSkills.Context.GetColorBySkillGroup(skill);
                    // An Active slot has no level-up action, so listeners from an Enabled state
                    // are removed.
                    lvlUpButton.onClick.RemoveAllListeners();
                    if (image != null)
                        image.StopBlink();

                    icon.sprite = spriteContext.skillSprite;
                    icon.gameObject.SetActive(true);
                    level.text = skill.SkillLevel.ToString();
                    // Experience text is rounded to whole numbers, for example 30/120.
                    progressBarText.text = skill.AccumulatedExperience.ToString("0") + "/" + skill.NextLevelExperience.ToString("0");
                    progressBar.fillAmount = skill.AccumulatedExperience / skill.NextLevelExperience;
                    // The cast keeps the level ratio fractional: level 3 of max 5 fills 0.6 rather
                    // than 0.
                    skillsFillBar.fillAmount = (float)skill.SkillLevel / skill.MaxSkillLevel;

                    if (skillTooltip != null)
                    {
                        StringBuilder abilityStrBuilder = new StringBuilder();
                        abilityStrBuilder.Append(("SKILL".Localize(ELCategory.Person) + ": ").SetColor(UIHelper.ClrHighlight) + skill.Name.Localize(ELCategory.Person).SetColor(UIHelper.ClrHighlight));
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(skill.Description.Localize(ELCategory.Person));
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(("CURRENT LEVEL".Localize(ELCategory.Person) + ": " + skill.SkillLevel).SetColor(UIHelper.ClrHighlight));
                        abilityStrBuilder.Append(Environment.NewLine);
                        abilityStrBuilder.Append(skill.GetSkillInfo(skill.SkillLevel).ItemInfoToString());

                        // The next-level comparison is added only while a higher level exists.
                        if (skill.SkillLevel + 1 <= skill.MaxSkillLevel)
                        {
                            abilityStrBuilder.Append(Environment.NewLine);
                            abilityStrBuilder.Append(Environment.NewLine);
                            abilityStrBuilder.Append(("NEXT LEVEL".Localize(ELCategory.Person) + ": " + (skill.SkillLevel + 1)).SetColor(UIHelper.ClrHighlight));
                            abilityStrBuilder.Append(Environment.NewLine);
                            abilityStrBuilder.Append(skill.CompareSkills(skill.SkillLevel, (skill.SkillLevel + 1)).ItemInfoToString());
                        }
                        skillTooltip.text = abilityStrBuilder.ToString();
                        skillTooltip.isLocalized = true;
                        skillTooltip.setPointAtEndOfString = false;
                    }
                }
                break;
            // Enabled is an unlocked but empty slot waiting for a skill choice.
            case ESkillItemType.Enabled:

                imgBg.color = enabledItemColor;
                mainFrame.color = _mainFrameDefaultColor;
                level.color = _levelDefaultColor;
                icon.color = _iconDefaultColor;
                icon.sprite = openItemSprite;
                if (image != null)
                    image.StartBlink();
                // Cleared before adding so a reused cell never runs two chooser handlers per
                // click.
                lvlUpButton.onClick.RemoveAllListeners();
                lvlUpButton.onClick.AddListener(
                    () =>
                    {
                        // Only teammates open the chooser; onSkillSelect runs from the dialog's
                        // callback, not on the click itself.
                        if (person.IsTeammate)
                        {
                            UIManager.instance.ChooseSkillDialog.Show(person.character, () =>
                            {
                                if (onSkillSelect != null)
                                {
                                    onSkillSelect.Invoke();
                                }
                            });
                        }
                    });
                // An empty slot shows empty bars and a placeholder 0/0 count.
                progressBar.fillAmount = 0;
                progressBarText.text = "0/0";
                skillsFillBar.fillAmount = 0;
                string tooltipText = "Enabled skill slot".Localize(ELCategory.Tooltip);
                skillTooltip.text = tooltipText;
                skillTooltip.isLocalized = true;
                break;
            // Disabled greys the frame, level and icon and resets every bar.
            case ESkillItemType.Disabled:

                imgBg.color = disabledItemColor;
                icon.color = disabledIconItemColor;
                level.color = disabledItemColor;
                mainFrame.color = disabledItemColor;
                icon.sprite = lockItemSprite;
                
                progressBar.fillAmount = 0;
                level.text = "0";
                progressBarText.text = String.Empty;
                skillsFillBar.fillAmount = 0;
            
                // A locked slot stops blinking and loses its click action.
                if (image != null)
                    image.StopBlink();
                lvlUpButton.onClick.RemoveAllListeners();
                // The intellect needed comes from the slot index and is inserted highlighted into
                // the localized sentence.
                int requiredIntellect = SpecialModifiersSkills.Context.GetIntellectBySkillSlots(slotIndex);
                string tooltipText1 = "Required {0} intellect to unlock skill slot".Localize(ELCategory.Tooltip);
                tooltipText1 = tooltipText1.Replace("{0}", requiredIntellect.ToString().SetColor(
                       SpecialModifiersWeapon.Context.skillPositiveColor
                    ));
                skillTooltip.text = tooltipText1;
                skillTooltip.isLocalized = true;
                break;
        }
    }

    /// <summary>
    /// Pool hooks: taken cells return to the parent's origin, retained ones are parked at (-3000,
    /// -3000) instead of being deactivated.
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
