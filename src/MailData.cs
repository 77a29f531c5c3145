/*
 * Describes one authored mail: sender, watermark, subject and body, an optional linked quest or
 * quest template with its arguments, and actions. The parameterless constructor gives every
 * reference field a new empty object and sets the type to FYI, so readers such as MailManager can
 * use guid.strGuid or questTemplate.IsValid without null checks. The copy constructor builds new
 * wrapper objects from each of the other mail's fields instead of sharing them.
 */
using I2.Loc;
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class MailData
{
    public string name;

    public GuidContext guid;
    public EMailType type;
    public PersonRef from;
    public SpriteRef watermark;
    public bool usePersonOrgAsWatermark = false;

    public string subject;
    [Multiline]
    public string body;

    /// <summary>
    /// MailManager.SpawnMail replaces this with a reference to the quest it generates when
    /// questTemplate is valid.
    /// </summary>
    public QuestRef quest;
    public QuestTemplateRef questTemplate;
    public WariantFList questTemplateArgs;
    public ActionSet actions;

    public MailData()
    {
        guid = new GuidContext();
        type = EMailType.FYI;
        from = new PersonRef();
        watermark = new SpriteRef();
        quest = new QuestRef();
        questTemplate = new QuestTemplateRef();
        questTemplateArgs = new WariantFList();
        actions = new ActionSet();
    }

    public MailData(MailData other)
    {
        guid = new GuidContext(other.guid);
        type = other.type;
        from = new PersonRef(other.from);
        watermark = new SpriteRef(other.watermark);
        usePersonOrgAsWatermark = other.usePersonOrgAsWatermark;
        subject = other.subject;
        body = other.body;
        quest = new QuestRef(other.quest);
        questTemplate = new QuestTemplateRef(other.questTemplate);
        questTemplateArgs = new WariantFList(other.questTemplateArgs);
        actions = new ActionSet(other.actions);
    }
}
