/*
 * Shows a dialog with one card per person, cloned from a template into a horizontal row. Cards are
 * kept in a map so _reset can destroy them all before each new list and on close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class NUDisplayPersonDialog : NUDialog<NUDisplayPersonDialog>
{
    public GameObject teammateTemplate;
    public HorizontalLayoutGroup crewItems;
    public Text title;

    private readonly Dictionary<GameObject, Person> _map = new Dictionary<GameObject, Person>();

    public void Show(ICollection<Person> persons, string localizedCaptionText = null, string localizedTitleText = null, bool isPrisoners = false)
    {
        SetDialogLocalizedCaption(localizedCaptionText);

        // With no title text the title object is left as it was.
        if (!string.IsNullOrEmpty(localizedTitleText))
        {
            title.text = localizedTitleText;
            title.gameObject.SetActive(true);
        }

        // Clearing first makes a repeat Show replace the row instead of extending it.
        _reset();
        foreach (Person person in persons)
        {
            _addTeammate(person, isPrisoners);
        }

        base.Show(true);
    }

    public override void OnCloseAction()
    {
        base.OnCloseAction();
        _reset();
    }

    private void _reset()
    {
        foreach (GameObject go in _map.Keys)
        {
            Destroy(go);
        }
        _map.Clear();
    }

    private void _addTeammate(Person person, bool isPrisoner)
    {
        GameObject go = Instantiate(teammateTemplate);
        go.SetActive(true);
        go.transform.SetParent(crewItems.transform);
        go.transform.localScale = Vector3.one;

        Text teammate = go.transform.FindChild("Name").gameObject.GetComponent<Text>();
        // Only the text before the first space is localized; a name starting with a space uses the
        // whole name. Example: "A B" shows a localized "A", then underscores become spaces.
        string[] firstLastName = person.name.Split(' ');
        string name = (!string.IsNullOrEmpty(firstLastName[0]) ? firstLastName[0] : person.name).Localize(ELCategory.Name);
        name = name.Replace('_', ' ');
        teammate.text = name;
        teammate.color = person.Color;

        Image img = go.transform.FindChild("Icon").gameObject.GetComponent<Image>();
        img.sprite = person.Icon;

        Transform imgGrates = go.transform.FindChild("Icon/imgGrates");
        // Bars over the icon show only for prisoners.
        imgGrates.gameObject.SetActive(isPrisoner);

        NUToolTip toolTip = go.GetComponent<NUToolTip>();
        toolTip.isLocalized = true;
        toolTip.text = person.LocalizedToolTipText;

        // Only the keys are read, by _reset.
        _map.Add(go, person);
    }
}
