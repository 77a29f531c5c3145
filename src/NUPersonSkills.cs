/*
 * Builds one row for each skill whose level is above zero, and lets the player choose the
 * character's ability skill through the rows' toggles. SetPerson collects the skills, destroys the
 * old rows, creates new ones and then sets each toggle. Rows in _items and skills in _topSkills
 * stay in the same order, and OnSkillToggled uses that to map a row to its skill. The
 * _inSetCharacter flag stops toggle callbacks fired while isOn is set from changing the ability
 * skill.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NUPersonSkills : NUBaseComponent
{
    public GameObject itemTemplate;
	public Color strengthColor;
    public Color willColor;
    public Color agilityColor;
    public Color intellectColor;

    private Person _person;
    private Character _character;
    private bool _inSetCharacter = false;

    private readonly List<GameObject> _items = new List<GameObject>();
    private readonly List<ICommonSkill> _topSkills = new List<ICommonSkill>();

    public void SetPerson(Person person)
    {
        _inSetCharacter = true;

        _person = person;
        // The person is assumed to have a character; its skills drive every row.
        _character = _person.character;

        _topSkills.Clear();

        for (int i = 0; i < _character.GetSkillsCount(); i++)
        {
            var skill = _character.GetSkill(i);
            if (skill.SkillLevel > 0)
            {
                _topSkills.Add(skill);
            }
        }

        foreach (var item in _items)
        {
            Destroy(item);
        }
        _items.Clear();

        foreach (var topSkill in _topSkills)
        {
            var item = CreateItem();
            UpdateItem(item, topSkill);
            _items.Add(item);
        }

        // Toggles can be used only for a player-owned character at a station; elsewhere they show
        // the choice but cannot change it.
        bool isEditable = _character.IsOwnedByPlayer && Game.IsStation;
        for (int i = 0; i < _topSkills.Count; i++)
        {
            var skillGO = _items[i];

            var skill = _topSkills[i];

            var toggle = skillGO.GetComponent<Toggle>();
            var selection = skillGO.transform.FindChild("Selection").GetComponent<Image>();
            // Only the row whose skill matches AbilitySkillKind is switched on, and its Selection
            // image is shown to match.
            if (_character.AbilitySkillKind == skill.SkillKind)
            {
                toggle.isOn =  true;
            }
            else
            {
                toggle.isOn = false;
            }

            selection.gameObject.SetActive(toggle.isOn);
            toggle.interactable = isEditable;
        }

        _inSetCharacter = false;
    }

    private GameObject CreateItem()
    {
        var go = Instantiate(itemTemplate);
        var rectTransform = go.transform;
        rectTransform.SetParent(itemTemplate.transform.parent);
        rectTransform.localScale = Vector3.one;
        go.SetActive(true);

        // After adding, childCount includes the new row, so this puts it just before the child
        // that was last before it was added.
        rectTransform.SetSiblingIndex(rectTransform.parent.childCount - 2);
        return go;
    }

    private void UpdateItem(GameObject item, ICommonSkill skill)
    {
        var rectTransform = item.transform;
        var icon = rectTransform.FindChild("IconFrame/Icon").GetComponent<Image>();
        var skillSpriteCache = SpecialModifiersSkills.Context.GetSkillSpriteByType(skill.SkillKind);
        icon.sprite = skillSpriteCache.skillSprite;

        Image frameIcon = rectTransform.FindChild("IconFrame").GetComponent<Image>();
        frameIcon.color = SpecialModifiersSkills.Context.GetColorBySkillGroup(skill.SkillGroup, false);

        Text name = rectTransform.FindChild("Bar/Name").GetComponent<Text>();
        name.text = skill.Name.Localize(ELCategory.Person);

        Text value = rectTransform.FindChild("Value").GetComponent<Text>();
        value.text = skill.SkillLevel.ToString();

        Image amount = rectTransform.FindChild("Bar/Amount").GetComponent<Image>();
        // The bar width is the level over 12, so level 6 fills half the bar.
        amount.transform.localScale = new Vector3(skill.SkillLevel / 12f, 1f, 1f);

        NUToolTip nutip = item.transform.GetComponent<NUToolTip>();
        if (nutip != null)
        {
			// The placeholders are replaced after localizing, so translations must keep them
			// unchanged.
			string str = "Experience {accumulatedExperience} / {nexLevelExperience}".Localize(ELCategory.Person);
			str += "\n";
			str += "Grow Speed {growSpeed}%".Localize(ELCategory.Person);
			str += "\n";
			str += skill.Description.Localize(ELCategory.Person);
            // "######0" prints the whole number with at least one digit, and the grow speed is
            // multiplied by 100 with one decimal, so 1.25 gives 125.0.
            str = str.Replace("{accumulatedExperience}",skill.AccumulatedExperience.ToString("######0"));
            str = str.Replace("{nexLevelExperience}", skill.NextLevelExperience.ToString(""));
            str = str.Replace("{growSpeed}", (skill.GrowSpeedCoefficient * 100f).ToString("F1"));
            nutip.text = str;
            nutip.isLocalized = true;
		}
    }

    /// <summary>
    /// Only a toggle that turns on has any effect; turning one off changes nothing, and the dialog
    /// and portrait are refreshed after the ability skill changes.
    /// </summary>
    public void OnSkillToggled(GameObject go)
    {
        if (_inSetCharacter || !_character.IsOwnedByPlayer || !Game.IsStation)
        {
            return;
        }

        var toggle = go.GetComponent<Toggle>();
        if (toggle.isOn)
        {
            int skillIndex = _items.IndexOf(go);
            var skill = _topSkills[skillIndex];
            _character.AbilitySkillKind = skill.SkillKind;
            UIManager.instance.MemberDialog.OnMainAblilityChanged();
            UIManager.instance.CharacterPanel.UpdatePortrait(_person);
        }
    }
}
