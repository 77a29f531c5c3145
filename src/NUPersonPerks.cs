/*
 * Lists a character's perks as entries cloned from a template, each with a localized name, a count
 * and a tooltip. Awake hides the template, moves it under this object and remembers its old parent
 * as the container for the clones. SetCharacter destroys the previous clones and draws five perk
 * groups, each pairing a storage list from the shared perk storage with the character's matching
 * index list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NUPersonPerks : NUBaseComponent
{
    public GameObject perkTemplate;

    private Transform _parent;
    private List<GameObject> _perkPool;

    private void Awake()
    {
        _perkPool = new List<GameObject>();
        if (perkTemplate != null)
        {
            _parent = perkTemplate.transform.parent;
            // The template is hidden and moved out of the list container, so it does not show
            // among the clones.
            perkTemplate.SetActive(false);
            perkTemplate.transform.SetParent(transform);
        }
    }

    public void SetCharacter(Character character)
    {
        // Old entries are destroyed every time, so calling this again never duplicates perks.
        for (int i = 0; i < _perkPool.Count; i++)
        {
            Destroy(_perkPool[i]);
        }
        _perkPool.Clear();

        if (character != null)
        {
            var context = SpecialModifiersSkills.Context;
            var pm = context.perkStorage;

            DrawPerksInternal(pm.attributePerks, character.attributePerkList);
            DrawPerksInternal(pm.skillPerks, character.skillsPerkList);
            DrawPerksInternal(pm.specialAbilityCharacterPerks, character.specialCharacterPerkList);
            DrawPerksInternal(pm.specialAbilityWeaponPerks, character.specialWeaponPerkList);
            DrawPerksInternal(pm.specialAbilitySkillSpeedPerks, character.skillGrowSpeedPerkList);
        }

        // Activated even for a null character, which leaves an empty list.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Each ValuePair's index selects the perk in storage, and its value is the count shown; null
    /// perks are skipped.
    /// </summary>
    private void DrawPerksInternal<T>(IList<T> storage, IList<ValuePair> perkIndexStorage) where T : Perk
    {
        for (int i = 0; i < perkIndexStorage.Count; ++i)
        {
            ValuePair pair = perkIndexStorage[i];
            T perk = storage[pair.index];

            if(perk == null)
            {
                continue;
            }

            string perkName = perk.Name.Localize(ELCategory.Person);

            // Create go view
            var go = Instantiate(perkTemplate);
            Text name = go.transform.GetTransformInChildren("PERK_NAME").GetComponent<Text>();
            Text countText = go.transform.GetTransformInChildren("COUNT_VALUE").GetComponent<Text>();
            name.text = perkName;
            // The count is shown only above 1: a value of 3 gives "(3)", and 1 shows nothing.
            if (pair.value > 1)
            {
                countText.text = "(" + pair.value + ")";
            }
            else
            {
                countText.text = string.Empty;
            }
            go.transform.SetParent(_parent);
            // Scale is reset after reparenting, so the clone has unit scale under its new parent.
            go.transform.localScale = Vector3.one;
            var nutip = go.AddComponent<NUToolTip>();
            nutip.text = perk.Description.Localize(ELCategory.Person);
            nutip.isLocalized = true;
            go.SetActive(true);

            _perkPool.Add(go);
        }
    }
}
