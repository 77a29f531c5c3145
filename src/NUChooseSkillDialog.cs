/*
 * Lets the player pick one unlearned skill for a character and raise it to its next level. Show
 * keeps the character's level-0 skills, skipping the Lead and Tnt kinds, and builds one card per
 * skill from the template, spread over two panels. _itemMap links each card object to its skill
 * and is shared by CreateItem, Clear and OnPerkButtonClicked. A click grants exactly the
 * experience the next level needs, then hides the dialog, destroys the cards and calls the stored
 * completion callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NUChooseSkillDialog : NUDialog<NUChooseSkillDialog>
{
	/// <summary>
	/// Pairs a card's position among the offered skills with its skill; OnPerkButtonClicked reads
	/// only the skill.
	/// </summary>
	private struct SkillItem
	{
		public int index;
		public ICommonSkill skill;
	}

	public Transform topPanel;
	public Transform bottomPanel;
	public GameObject template;
	public GameObject topSpacer;
	public GameObject bottmSpacer;

	/// <summary>
	/// Keyed by the card object that the click handler receives; Clear destroys every key.
	/// </summary>
	private readonly Dictionary<GameObject, SkillItem> _itemMap = new Dictionary<GameObject, SkillItem>();

	private Character _actor;
	/// <summary>
	/// Runs after a skill is picked; it may be null.
	/// </summary>
	private Action _onComplete;

	public void Show(Character character, Action onComplete)
	{
		_actor = character;
		_onComplete = onComplete;

		// Set caption.
		string caption = "Pick new skill for {personName}".Localize(ELCategory.Person);
		// The placeholder is swapped after localizing, so each translation only has to keep the
		// token.
		caption = caption.Replace("{personName}", character.Name.LocalizedPersonName());
		SetDialogLocalizedCaption(caption);

		// Clear map.
		Clear();

		var freeSkills = new List<ICommonSkill>();
		
		for (var i = 0; i < _actor.GetSkillsCount(); i++)
		{
			var skill = _actor.GetSkill(i);
			// Skills of the Lead and Tnt kinds are never offered.
			if (skill.SkillKind == ESkillKind.Lead || skill.SkillKind == ESkillKind.Tnt)
			{
				continue;
			}
			// Only skills still at level 0 are offered.
			if (skill.SkillLevel == 0)
			{
				freeSkills.Add(skill);
			}
		}

		// i is the position in the filtered list, not the character's skill index, and it decides
		// which panel a card joins.
		for (var i = 0; i < freeSkills.Count; i++)
		{
			CreateItem(i, freeSkills[i]);
		}
		
		// Show myself.
		Show(true);
	}

	public void Hide()
	{
		Show(false);
	}

	private void Clear()
	{
		foreach (var item in _itemMap.Keys)
		{
			// Destroying keys does not change the dictionary, so the loop can finish before the
			// map is emptied.
			Destroy(item);
		}
		_itemMap.Clear();
	}

	private void CreateItem(int idx, ICommonSkill skill)
	{
		var go = Instantiate(template);
		// (idx + 1) & 2 sends cards 0, 3, 4, 7, 8 to the top panel and 1, 2, 5, 6 to the bottom
		// one, e.g. idx 2 gives 3 & 2 = 2.
		go.transform.SetParent(((idx + 1) & 2) == 0 ? topPanel : bottomPanel);
		// SetParent keeps the world transform by default, so the local scale is reset afterwards.
		go.transform.localScale = Vector3.one;
		var goItem = go.gameObject;
		goItem.SetActive(true);
		var perkItem = goItem.GetComponent<PerkItemController>();

		_itemMap[goItem] = new SkillItem {index = idx, skill = skill};
		
		perkItem.perkName.text = skill.Name.Localize(ELCategory.Person);
		perkItem.perkDescription.text = skill.Description.Localize(ELCategory.Person);
		// The icon sprite comes from the skill kind and is tinted black; its background colour
		// comes from the skill group.
		SpecialModifiersSkillsContext.SkillSprite skillInfo =  SpecialModifiersSkills.Context.GetSkillSpriteByType(skill.SkillKind);
		perkItem.icon.sprite = skillInfo.skillSprite;
		perkItem.icon.color = Color.black;
		perkItem.iconbg.sprite = SpecialModifiersSkills.Context.defaultSkillBackgroundSprite;
		perkItem.iconbg.color = SpecialModifiersSkills.Context.GetColorBySkillGroup(skill.SkillGroup, false);
		perkItem.perkName.text = skill.Name.Localize(ELCategory.Person);
		// The tooltip holds a SKILL heading with the skill description, a blank line, then an
		// ABILITY heading with the ability description.
		var sb = new StringBuilder();
		sb.AppendLine("SKILL".Localize(ELCategory.Person).SetColor(UIHelper.ClrHighlight));
		sb.Append(skill.Description.Localize(ELCategory.Person));
		sb.AppendLine(); sb.AppendLine();
		sb.AppendLine("ABILITY".Localize(ELCategory.Person).SetColor(UIHelper.ClrHighlight));
		sb.Append(skill.Ability.Description.Localize(ELCategory.Person));
		perkItem.tooltip.text = sb.ToString();
		// Marked as localized because every piece was localized above.
		perkItem.tooltip.isLocalized = true;

		var skillInfo1 = new StringBuilder();
		// Stats are shown for SkillLevel + 1, which is level 1 for an offered level-0 skill.
		skillInfo1.Append(ItemHelper.ItemInfoToString(skill.GetSkillInfo(skill.SkillLevel + 1), ": ", " "));
		skillInfo1.Append(Environment.NewLine);
		skillInfo1.Append(Environment.NewLine);
		skillInfo1.Append("ABILITY".Localize(ELCategory.Person) + ": " + skill.Ability.Name.Localize(ELCategory.UGUI));
		skillInfo1.Append(Environment.NewLine);
		skillInfo1.Append(ItemHelper.ItemInfoToString(skill.GetAbilityInfo(skill.SkillLevel + 1), ": ", " "));
		perkItem.perkValues.text = skillInfo1.ToString();

		// Both spacers go back to the end of their parents after each card, keeping them after the
		// cards.
		topSpacer.transform.SetAsLastSibling();
		bottmSpacer.transform.SetAsLastSibling();
	}

	public void OnPerkButtonClicked(GameObject go)
	{
		// The skill is looked up again on the character by kind rather than taken from the map
		// entry.
		var skill = _actor.GetSkill(_itemMap[go].skill.SkillKind);

		// gaining pure exp points
		var needPoints = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(skill.SkillLevel + 1);
		// Grants the experience still missing for the next level, e.g. 100 needed with 30 already
		// accumulated grants 70.
		float deltaExpPoints = needPoints - skill.AccumulatedExperience;

		skill.GainExperience(deltaExpPoints, false);

		// Hidden and cleared before the callback runs, so the callback can open the dialog again.
		Show(false);

		Clear();

		if (_onComplete != null)
		{
			_onComplete();
		}
	}
}
