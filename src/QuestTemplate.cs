/*
 * Named quest template holding argument values and a prototype Quest, copied through their own
 * copy constructors.
 */
using System;

[Serializable]
public class QuestTemplate
{
	public string id;
	public WariantFList wargs;
    public Quest template;

    public QuestTemplate(QuestTemplate other)
    {
        id = other.id;
        wargs = new WariantFList(other.wargs);
        template = new Quest(other.template);
    }
}
