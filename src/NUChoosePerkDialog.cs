/*
 * Shows the level-up perk picker. Show fills the caption and header, removes items from a previous
 * use and builds one item from the template for each offered perk. Each item keeps the perk's
 * array index, keyed by the item's GameObject. On a click, that index goes to the stored callback
 * once, the dialog hides and clears its items, and OnComplete runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NUChoosePerkDialog : NUDialog<NUChoosePerkDialog>
{
  public GameObject template;

  private Character _actor;
  private System.Action OnComplete;

  /// <summary>
  /// Set by Show and cleared after its first call, so one Show produces at most one result.
  /// </summary>
  private DialogResultInt CallBackResult { get; set; }

  /// <summary>
  /// Links each created item object to its perk. The click handler uses it to find the index, and
  /// Clear uses it to destroy all items.
  /// </summary>
  private readonly Dictionary<GameObject, PerkItem> _itemMap = new Dictionary<GameObject, PerkItem>();

  public void Show(Character character, IPerk[] perks, DialogResultInt callBackResult, System.Action onComplete)
  {
    _actor = character;
    OnComplete = onComplete;
    string title = "Choose Perk for {personName}".Localize(ELCategory.Person);
    title = title.Replace("{personName}", character.Name.LocalizedPersonName());
    SetDialogLocalizedCaption( title );

    Text txt = transform.FindChild("Main/Header/Text").GetComponent<Text>();
    txt.text = "{personName} has reached a new level {level}\nPlease choose a new Perk".Localize(ELCategory.Person);
    txt.text = txt.text.Replace("{personName}", character.Name.LocalizedPersonName().SetColor(UIHelper.ClrHighlight));
    // The header shows the level being reached: with GainLevel 4 it shows 5.
    txt.text = txt.text.Replace("{level}", (character.GainLevel + 1).ToString().SetColor(UIHelper.ClrHighlight));

    CallBackResult = callBackResult;

    // Items from a previous Show are destroyed before the new ones are made, so indices start from
    // 0 for the new array.
    Clear();

    for (int i = 0; i < perks.Length; ++i)
    {
      CreateItem(i, perks[i]);
    }
    
    Show(true);
  }

  public void Hide()
  {
    Show(false);
  }

  private void Clear()
  {
    foreach (var go in _itemMap.Keys)
    {
      Destroy(go);
    }
    _itemMap.Clear();
  }

  private struct PerkItem
  {
    /// <summary>
    /// Position of the perk in the array passed to Show; this value is returned to the callback.
    /// </summary>
    public int index;
    public IPerk perk;
  }

  private void CreateItem(int idx, IPerk perk)
  {
    GameObject go = Instantiate(template);
    go.transform.SetParent(template.transform.parent);
    go.transform.localScale = Vector3.one;
    GameObject itemGameObject = go.gameObject;
    itemGameObject.SetActive(true);

    PerkItemController viewController = itemGameObject.GetComponent<PerkItemController>();
    
    PerkItem item = new PerkItem { index = idx, perk = perk };
    // Name and description are set for every perk type; the cases below change the icon and values
    // and may replace the name.
    viewController.perkName.text = perk.Name.Localize(ELCategory.Person);
    viewController.perkDescription.text = perk.Description.Localize(ELCategory.Person);

    switch (perk.PerkType)
    {
      case EPerkType.AttributeIncreasePerk:
        var attribPerk = perk as AttributeIncreasePerk;
        if (attribPerk != null)
        {
          var values = String.Empty;
          var context = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context;
          viewController.icon.sprite = attribPerk.perkSprite;
          viewController.icon.color = Color.black;
          viewController.iconbg.sprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultSkillBackgroundSprite;

          // Each attribute the perk raises adds a comparison of its current total, base plus perk,
          // with one point more. For example, base 10 and perk 2 compare 12 with 13.
          if (attribPerk.strength > 0)
          {
            // The background color is overwritten by each matching attribute, so when several are
            // raised, intellect beats agility and agility beats strength.
            viewController.iconbg.color = context.GetColorBySkillGroup(ESkillGroup.Strength, true);
            var strength = _actor.BaseStrength + _actor.PerkStrength;
            values += _actor.CompareStrengthInfo(strength, strength + 1).ItemInfoToString(": ", " ");
          }
          if (attribPerk.agility > 0)
          {
            viewController.iconbg.color = context.GetColorBySkillGroup(ESkillGroup.Agility, true);
            var agility = _actor.BaseAgility + _actor.PerkAgility;
            values += _actor.CompareAgilityInfo(agility, agility + 1).ItemInfoToString(": ", " ");
          }
          if (attribPerk.intellect > 0)
          {
            viewController.iconbg.color = context.GetColorBySkillGroup(ESkillGroup.Intellect, true);
            var intel = _actor.BaseIntellect + _actor.PerkIntellect;
            values += _actor.CompareIntellectInfo(intel, intel + 1).ItemInfoToString(": ", " ");
          }

          viewController.perkValues.text = values;
        }
        viewController.tooltip.enabled = false;
        break;

      case EPerkType.SkillGrowPerk:
        var growPerk = perk as SkillGrowPerk;
        if (growPerk != null)
        {
          var skillSprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetSkillSpriteByType(growPerk.growSkill);
          viewController.icon.sprite = skillSprite.skillSprite;
          viewController.icon.color = Color.black;
          viewController.iconbg.sprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultSkillBackgroundSprite;

          var skillGroup = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetGroupBySkillType(growPerk.growSkill);
          viewController.iconbg.color = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetColorBySkillGroup(skillGroup, false);

          var skill = _actor.GetSkill(growPerk.growSkill);
          // The title becomes the skill's name and the level it would reach: a skill at level 3
          // shows level 4.
          viewController.perkName.text = skill.Name.Localize(ELCategory.Person) + " - " + "level".Localize(ELCategory.Person) + " " + (skill.SkillLevel + 1);

          // Values show the skill comparison, a blank line, the ability name, then the ability
          // comparison for the same step up one level.
          var values = new StringBuilder();
          values.Append(skill.CompareSkills(skill.SkillLevel, skill.SkillLevel + 1).ItemInfoToString(": ", " "));
          values.Append(Environment.NewLine); values.Append(Environment.NewLine);
          values.Append("ABILITY".Localize(ELCategory.Person)+": "+skill.Ability.Name.Localize(ELCategory.UGUI));
          values.Append(Environment.NewLine);
          values.Append(skill.CompareAbility(skill.SkillLevel, skill.SkillLevel + 1).ItemInfoToString(": ", " "));
          viewController.perkValues.text = values.ToString();

          // Only skill perks get a tooltip: the skill description and the ability description,
          // each under a highlighted heading.
          var tipText = new StringBuilder();
          tipText.AppendLine( "SKILL".Localize(ELCategory.Person).SetColor(UIHelper.ClrHighlight) );
          tipText.Append(skill.Description.Localize(ELCategory.Person));
          tipText.AppendLine(); tipText.AppendLine();
          tipText.AppendLine("ABILITY".Localize(ELCategory.Person).SetColor(UIHelper.ClrHighlight));
          tipText.Append(skill.Ability.Description.Localize(ELCategory.Person));

          viewController.tooltip.enabled = true;
          viewController.tooltip.text = tipText.ToString();
          viewController.tooltip.isLocalized = true;
        }
        break;

      case EPerkType.SpecialAbilityCharacterPerk:
        viewController.tooltip.enabled = false;
        var textValues = new StringBuilder();
        textValues.AppendLine( perk.Description.Localize(ELCategory.Person) );

        var specAbilityCharPerk = perk as SpecialAbilityCharacterPerk;
        if (specAbilityCharPerk != null)
        {
          textValues.AppendLine();
          // Evasion info is added only when the perk raises the evasion amplifier above zero.
          if (specAbilityCharPerk.modifiers.characterEvasionChanceAmplifier > 0.0f)
            textValues.AppendLine(_actor.GetEvasionInfo(specAbilityCharPerk.modifiers.characterEvasionChanceAmplifier).ItemInfoToString(": ", " "));
        }
          
        viewController.icon.sprite = perk.Icon;
        viewController.icon.color = Color.black;
        viewController.iconbg.sprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultPerkBackgroundSprite;
        viewController.iconbg.color = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultPerkBackgroundColor;

        viewController.perkValues.text = (textValues.ToString());
        break;

      case EPerkType.SpecialAbilityWeaponPerk:
        viewController.tooltip.enabled = false;
        var textValues2 = new StringBuilder();
        textValues2.AppendLine( perk.Description.Localize(ELCategory.Person) );

        var specAbilityWeaponPerk = perk as SpecialAbilityWeaponPerk;
        if (specAbilityWeaponPerk != null)
        {
          textValues2.AppendLine();
          // The character builds the weapon info from the perk's modifiers and their type.
          textValues2.AppendLine( _actor.GetWeaponPerksInfo(specAbilityWeaponPerk.modifiers, specAbilityWeaponPerk.modifiers.modifierType).ItemInfoToString(": ", " "));
        }
          
        viewController.icon.sprite = perk.Icon;
        viewController.icon.color = Color.black;
        viewController.iconbg.sprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultPerkBackgroundSprite;
        viewController.iconbg.color = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultPerkBackgroundColor;

        viewController.perkValues.text = (textValues2.ToString());
        break;

      default:
        viewController.tooltip.enabled = false;
        // Any other perk type shows its own icon and description on the default perk background.
        viewController.icon.sprite = perk.Icon;
        viewController.icon.color = Color.black;
        viewController.iconbg.sprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultPerkBackgroundSprite;
        viewController.iconbg.color = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.defaultPerkBackgroundColor;
        viewController.perkValues.text = perk.Description.Localize(ELCategory.Person);
        break;
    }
    
    _itemMap[itemGameObject] = item;
  }

  public void OnPerkButtonClicked(GameObject go)
  {
    if (CallBackResult != null)
    {
      // Reports success with the index the perk had in the array, then drops the callback so later
      // clicks report nothing.
      CallBackResult(true, _itemMap[go].index);
      CallBackResult = null;
    }
    
    Show(false);
    // Clear runs after the lookup above, because it empties the map that the clicked object was
    // found in.
    Clear();

    if (OnComplete != null)
    {
      OnComplete();
    }
  }
}
