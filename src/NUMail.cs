/*
 * Fills a mail view from a Mail: sender icon, name and colour, an optional watermark, and subject
 * and body text with placeholders substituted. For a quest mail whose quest is found, the quest
 * info block and its divider are shown. Substitution values come from the mail's own values, the
 * quest's replacements and every quest counter, and are applied to the localized subject and body.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUMail : NUBaseComponent
{
    public GameObject div;

    public Image fromIcon;

    public Text fromText;

    public Image watermarkIcon;

    public Text subject;

    public Text body;

    private NUQuestInfo _questInfo;

    private Person _fromPerson;

    public Mail CurrentMail { get; private set; }

    public void Init(Mail mail)
    {
        this.CurrentMail = mail;
        _fromPerson = Game.personPool.PersonByRef(mail.data.from);
        // An unknown sender stops here: CurrentMail is set, but the fields still show the previous
        // mail.
        if (_fromPerson == null) return;
        this.fromIcon.sprite = _fromPerson.Icon;
        this.fromText.text = _fromPerson.LocalizedFirstName;
        this.fromText.color = _fromPerson.Color;

        this.watermarkIcon.gameObject.SetActive(false);
        // The sender organization's icon takes precedence over the mail's own watermark; if
        // neither exists the watermark stays hidden.
        if (CurrentMail.data.usePersonOrgAsWatermark)
        {
            var organization = Game.orgManager.OrgById(_fromPerson.org.id);
            if (organization != null && organization.Icon != null)
            {
                this.watermarkIcon.sprite = organization.Icon;
                this.watermarkIcon.gameObject.SetActive(true);
            }
        }
        else if (CurrentMail.data.watermark.obj != null)
        {
            this.watermarkIcon.sprite = CurrentMail.data.watermark.obj;
            this.watermarkIcon.gameObject.SetActive(true);
        }

        var t = CurrentMail.data.subject.Localize(ELCategory.Event);
        var b = CurrentMail.data.body.Localize(ELCategory.Event);

        var quest = Game.questManager.QuestByRef(CurrentMail.data.quest);

        this._questInfo = this.transform.FindChild("ScrollArea/Mask/Content/NUQuestInfo").gameObject.GetComponent<NUQuestInfo>();

        this._questInfo.gameObject.SetActive(false);
        div.SetActive(false);

        if (CurrentMail.data.type == EMailType.MandatoryQuest || CurrentMail.data.type == EMailType.OptionalQuest)
        {
            if (quest != null)
            {
                this._questInfo.UpdateQuestInfo(quest.id);
                this._questInfo.gameObject.SetActive(true);
                div.SetActive(true);
            }
        }

        // Falls back to a new empty list when the mail carries no values of its own.
        var newMailValues = CurrentMail.values ?? new WariantFList ();
        var avList = quest != null ? new Wariant(quest.replacements) : new Wariant();
        avList.ExpandByBracketedValues(t);
        avList.ExpandByBracketedValues(b);
        newMailValues.Add(avList);
        foreach (var counterEntries in Game.questManager.QuestCounters())
        {
            // Each quest counter is exposed as a value named "@" plus the counter's name, so text
            // can refer to counters that way.
            var iv = newMailValues.Value<VValueInt>("@" + counterEntries.Value.name);
            iv.value = counterEntries.Value.counter;
        }

        subject.text = newMailValues.ApplyToText(t);
        body.text = newMailValues.ApplyToText(b, true, true);

        var scroll = this.transform.FindChild("ScrollArea").gameObject.GetComponent<ScrollRect>();
        // Resets the scroll to the top so each mail opens at its start.
        scroll.verticalNormalizedPosition = 1.0f;
    }
}
