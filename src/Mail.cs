/*
 * Wraps a copied MailData with runtime state: whether it was shown, the game day it was created
 * and optional argument values. The constructors copy the MailData, so a Mail never shares it with
 * its source.
 */
using I2.Loc;
using Newtonsoft.Json;
using System;

[Serializable]
public class Mail
{
    public MailData data;
    public bool shown;
    public float creationDay;
    public WariantFList values;

    // For serialization
    public Mail()
    {
        data = new MailData();
    }

    public Mail(Mail other)
    {
        data = new MailData(other.data);
        shown = other.shown;
        creationDay = other.creationDay;
    }

    public Mail(MailData data, WariantFList args, float creationDay, bool makeNewId = false)
    {
        this.data = new MailData(data);
        this.creationDay = creationDay;

        if (makeNewId)
        {
            // The copy's guid is reset, so it no longer matches the guid of the MailData it was
            // built from.
            this.data.guid.Reset();
        }

        if (args != null)
        {
            values = new WariantFList(args);
        }
    }
}
