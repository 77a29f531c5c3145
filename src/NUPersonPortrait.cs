/*
 * Shows a person's portrait sprite and level, or a plain sprite without a level, and toggles an
 * add button.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonPortrait : NUBaseComponent
{
    public Image personIcon;
    public Text personLevel;
    public GameObject btnAdd;

    public void SetIcon(Sprite sprite)
    {
        personIcon.sprite = sprite;
        personLevel.text = string.Empty;
    }

    public void ShowAddButton(bool show)
    {
        btnAdd.gameObject.SetActive(show);
    }    

    public void SetPerson(Person person)
    {
        if (person != null)
        {
            personIcon.sprite = person.portrait.obj;
            // The level is shown only for a person who has a character.
            personLevel.text = person.character != null ? person.character.Level.ToString() : string.Empty;
        }
        else
        {
            // A null person clears only the level, so the previous sprite stays.
            personLevel.text = string.Empty;
        }
    }
}
