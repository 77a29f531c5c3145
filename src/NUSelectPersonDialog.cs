/*
 * Lists persons as toggle items built from a template, lets the user pick one and reports the
 * choice through a callback. Show sets the texts, destroys the previous items, builds one item per
 * person, switches the first one on and opens the dialog. OnPersonToggled tracks the chosen
 * person, and the select button is usable only while one is chosen. Select reports that person and
 * closing reports null; both then destroy the items.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class NUSelectPersonDialog : NUDialog<NUSelectPersonDialog>
{
    public GameObject teammateTemplate;
    public HorizontalLayoutGroup crewItems;
    public Text title;
    public Button selectButton;

    private DialogResultPerson _callback = null;
    private Person _current = null;
    /// <summary>
    /// Maps each item object to its person; _reset destroys the keys and clears the map.
    /// </summary>
    private Dictionary<GameObject, Person> _map = new Dictionary<GameObject,Person>();

    public void Show(ICollection<Person> persons, DialogResultPerson callBackResult, string localizedCaptionText = null, string localizedTitleText = null, string localizedButtonText = null)
    {
        _callback = callBackResult;
        SetDialogLocalizedCaption(localizedCaptionText);

        if (!string.IsNullOrEmpty(localizedTitleText)){
            title.text = localizedTitleText;
            title.gameObject.SetActive(true);
        }

        // Expects the button to have a child named "Text" that holds a Text component.
        Text buttonText = selectButton.transform.FindChild("Text").GetComponent<Text>();
        if (!string.IsNullOrEmpty(localizedButtonText))
        {
            buttonText.text = localizedButtonText;
        }
        else
        {
            buttonText.text = "Select".Localize(ELCategory.UGUI);
        }

        _reset();
        _updateButtons();
        
        foreach (Person p in persons) _addTeammate(p);
        // Switches on only the first item that _map enumerates, then leaves the loop.
        foreach (var kvp in _map)
        {
            Toggle tog = kvp.Key.GetComponent<Toggle>();
            tog.isOn = true;

            break;               
        }

        Show();
    }

    public override void OnCloseAction()
    {
        base.OnCloseAction();

        if (_callback != null)
        {
            // Closing reports null, the same as making no choice.
            _callback(null);
        }
        _reset();
    }

    private void _reset()
    {
        foreach (GameObject obj in _map.Keys)
        {
            Destroy(obj);
        }
        _map.Clear();

        _current = null;

        selectButton.interactable = false;
    }

    private void _addTeammate(Person person)
    {
        GameObject obj = Instantiate(teammateTemplate);
        obj.SetActive(true);
        obj.transform.SetParent(crewItems.transform);
        obj.transform.localScale = Vector3.one;

        Text text = obj.transform.FindChild("Name").gameObject.GetComponent<Text>();
        // The label is the first word of the name, or the whole name when that word is empty (the
        // name starts with a space). It is localized and underscores become spaces, so "first_word
        // rest" shows as "first word".
        string[] names = person.name.Split(' ');
        string localName = (string.IsNullOrEmpty(names[0]) ? person.name : names[0]).Localize(ELCategory.Name);
        localName = localName.Replace('_', ' ');
        text.text = localName;
        text.color = person.Color;

        Image image = obj.transform.FindChild("Icon").gameObject.GetComponent<Image>();
        image.sprite = person.Icon;

        NUToolTip tooltip = obj.GetComponent<NUToolTip>();
        tooltip.isLocalized = true;
        tooltip.text = person.LocalizedToolTipText;

        _map.Add(obj, person);
    }

    private void _updateButtons()
    {
        selectButton.interactable = (_current != null);
    }

    public void OnPersonToggled(Toggle toggle)
    {
        Person person = _map[toggle.gameObject];
        // A toggle going off clears the choice only if it was the current one; a toggle going on
        // always becomes the current one.
        if (!toggle.isOn && _current == person) _current = null;
        if (toggle.isOn && _current != person) _current = person;
        _updateButtons();
    }

    public void OnSelectButtonPressed()
    {
        // The dialog is hidden and the callback gets the person before _reset destroys the items.
        Show(false);

        if (_callback != null)
        {
            _callback(_current);
        }
        _reset();
    }
}
