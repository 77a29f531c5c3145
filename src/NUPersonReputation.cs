/*
 * Fills a reputation panel with the person's name, organization name and icon, and the person's
 * attitude as a signed percentage with a text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonReputation : NUBaseComponent
{
    public Color negLimit;
    public Color posLimit;

    public GameObject bandits;
    public GameObject natives;
    public GameObject unions;
    public GameObject confs;

    public Text personName;
    public Text organizationName;
    public Image icon;

    public Text banditsRep;
    public Text nativesRep;
    public Text unionRep;
    public Text confRep;

    public Text attitudeValue;

    public void SetPerson(Person person)
    {
        personName.text = person.LocalizedName;
        organizationName.text = string.Empty;
        // The icon is hidden first, so it stays hidden when the organization is not found or has
        // no icon.
        icon.gameObject.SetActive(false);

        Organization org = Game.orgManager.OrgById(person.org.id);
        if (org != null)
        {
            if (org.Icon != null)
            {
                icon.sprite = org.Icon;
            icon.gameObject.SetActive(true);
            }
            organizationName.text = org.LocalizedFullName;
        }

        string attitude = UIHelper.AttitudeToText(person.org.Attitude(0), negLimit, default(Color), posLimit, true);
        // The attitude is multiplied by 100 and formatted with "0", so 0.25 is shown as 25 with
        // its sign.
        attitudeValue.text = UIHelper.NumberWithSignToString(person.org.Attitude(0) * 100f, "0") + " " + attitude;
    }
}
