/*
 * Singleton holding the player's received mails, keyed by a MailRef built from each mail's guid
 * string; it loads and saves them as a Data list and spawns new mails from the authored list on
 * the Database/System/Mail prefab. SpawnMail copies the authored MailData, rejects ids already
 * held, unknown ids and mails whose sender is missing or dead, may generate a quest from a
 * template, then stores the mail and tries to display it. ShowMailIfAny puts at most one unshown
 * mail on screen at a time, tracked in _exposingMail, and is retried on each minute tick from the
 * time line.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MailManager : ITimeMinuteUpdateable, IObjManager<Mail, MailRef>
{
    [Serializable]
    public class Data
    {
        public List<Mail> mails = new List<Mail>();
    }

    private const string prefabPath = "Database/System/Mail";

    private static MailManager _instance = null;
    /// <summary>
    /// Dictionary.Add throws on a repeated key, so Load and AddMail fail when two mails carry the
    /// same guid.
    /// </summary>
    private readonly Dictionary<MailRef, Mail> _mailMap = new Dictionary<MailRef, Mail>();

    /// <summary>
    /// Non-null while a mail is on screen; it blocks any other mail from being shown until the
    /// dialog callback clears it.
    /// </summary>
    private Mail _exposingMail = null;

    protected MailManager()
    {
        Reset();
        // If the time line does not exist yet, the manager is not registered and receives no
        // minute ticks.
        if (Game.timeLine != null)
        {
            Game.timeLine.RegisterOneMinuteListener(this);
        }
    }

    public static MailManager Instance()
    {
        if (_instance == null)
        {
            _instance = new MailManager();
        }
        return _instance;
    }

    /// <summary>
    /// Unregisters from the time line and drops the singleton; the next Instance() call builds a
    /// new, empty manager.
    /// </summary>
    public static void Destroy()
    {
        if (_instance == null)
        {
            Debug.LogError("Destroy() called on null _instance");
            return;
        }

        if (Game.timeLine != null)
        {
            Game.timeLine.UnregisterOneMinuteListener(_instance);
        }

        _instance = null;
    }

    /// <summary>
    /// Static, so it outlives Destroy; it is filled on the first successful PrefabMails call and
    /// reused afterwards.
    /// </summary>
    static List<MailData> prefabMailDatasCached = null;

    public static List<MailData> PrefabMails()
    {
        if (prefabMailDatasCached != null)
        {
            return prefabMailDatasCached;
        }

        GameObject prefab = Preloader.LoadGameObject(prefabPath);
        if (prefab == null)
        {
            Debug.LogError("Can't load prefab: " + prefabPath);
            // Each failure returns null without caching, so the next call tries the load again.
            return null;
        }

        GameObject go = GameObject.Instantiate(prefab);
        if (go == null)
        {
            Debug.LogError("Can't instantiate prefab: " + prefabPath);
            return null;
        }

        MailDataHolder mailDataHolder = go.GetComponent<MailDataHolder>();
        if (mailDataHolder == null)
        {
            Debug.LogError("Invalid prefab: " + prefabPath);
            return null;
        }

        // The temporary instance is destroyed at once, but the reference to its mails list is kept
        // as the cache.
        GameObject.DestroyImmediate(go);
        prefabMailDatasCached = mailDataHolder.mails;
        return mailDataHolder.mails;
    }

    public void Reset()
    {
        _mailMap.Clear();
    }

    #region Load & Save

    public static Data GetInitData()
    {
        var data = new Data();
        return data;
    }

    public void Load(Data data)
    {
        Reset();
        if (data != null)
        {
            foreach (var mail in data.mails)
            {
                _mailMap.Add(new MailRef(mail.data.guid.strGuid), mail);
            }
        }
    }

    public Data GetSaveData()
    {
        Data ret = new Data();

        foreach (var mail in _mailMap.Values)
        {
            // The returned Data holds the same Mail objects, not copies, so later changes to a
            // mail also show in it.
            ret.mails.Add(mail);
        }

        return ret;
    }

    #endregion


    public List<Mail> Mails()
    {
        return new List<Mail>(_mailMap.Values);
    }

    public void SpawnMail(MailRef mailRef, WariantFList mailArgs = null, bool isTemplate = false)
    {
        if (_mailMap.ContainsKey(mailRef))
        {
            Debug.LogWarning("Mail with id " + mailRef.Id + " has already been sent");
            return;
        }

        List<MailData> prefabMails = PrefabMails();
        // Finds the authored mail whose guid equals the requested id; -1 means no match.
        int prefabIndex = Array.FindIndex(prefabMails.ToArray(), o => { return (o.guid.strGuid == mailRef.Id); });
        if (prefabIndex == -1)
        {
            Debug.LogError("Unknown mail Id " + mailRef.Id);
            return;
        }

        // Works on a copy, so the quest and subject changes below never touch the cached authored
        // data.
        MailData prefabMailData = new MailData(prefabMails[prefabIndex]);

        Person from = Game.personPool.PersonByRef(prefabMailData.from);
        if (from == null || from.status == Person.EStatus.Dead)
        {
            Debug.LogWarning("Could not sent mail with id " + mailRef.Id + ": sender is dead");
            return;
        }

        if (prefabMailData.questTemplate.IsValid)
        {
            // The argument list goes through a local by ref, so if the callee assigns a new list
            // only the local changes, not prefabMailData.questTemplateArgs.
            WariantFList args = prefabMailData.questTemplateArgs;
            var q = Game.questManager.CreateQuestBytemplate(prefabMailData.questTemplate.id, ref args);
            if (q != null)
            {
                Game.questManager.AddGeneratedQuest(q);
                // If creation fails, quest keeps the value copied from the authored mail.
                prefabMailData.quest = new QuestRef(q.id);
            }
        }

        // isTemplate is passed as makeNewId: a template mail gets a reset guid and is not stored
        // under the template id, while a non-template mail keeps the authored guid, so the check
        // at the top blocks sending it twice.
        Mail m = new Mail(prefabMailData, mailArgs, Game.timeLine.GameDays, isTemplate);
        // update subject
        if (m.data.type == EMailType.MandatoryQuest || m.data.type == EMailType.OptionalQuest)
        {
            Quest q = Game.questManager.QuestById(m.data.quest.questId);
            if (q != null)
            {
                m.data.subject = q.name;
            }
        }

        AddMail(m);
        ShowMailIfAny();
        if (isTemplate)
        {
            Debug.Log("Mail " + m.data.guid.strGuid + " (Template " + mailRef.Id + ") has been sent");
        }
        else
        {
            Debug.Log("Mail " + m.data.guid.strGuid + " has been sent");
        }
    }

    public void AddMail(Mail mail)
    {
        _mailMap.Add(new MailRef(mail.data.guid.strGuid), mail);
    }

    public void ShowMailIfAny()
    {
        // Mail is shown only at a station, with the UI alive, no dimmer active and no other mail
        // on screen; otherwise it waits for the next minute tick or spawn.
        if (!Game.IsStation)
        {
            return;
        }

        if (!UIManager.IsAlive)
        {
            return;
        }

        if (NUDimmer.Activated())
        {
            return;
        }

        if (_exposingMail != null)
        {
            return;
        }

        // Picks the first unshown mail in dictionary enumeration order.
        foreach (var m in _mailMap.Values)
        {
            if (!m.shown)
            {
                _exposingMail = m;
                break;
            }
        }

        if (_exposingMail != null)
        {
            Debug.Log("Exposing mail " + _exposingMail.data.guid.strGuid);
            UIManager.instance.MailDialog.Show(_exposingMail, delegate (bool result, int state)
            {
                Debug.Log("Mail exposed " + _exposingMail.data.guid.strGuid);
                _exposingMail.shown = true;
                _exposingMail = null;
            });
        }
    }

    public void OnEnterTown()
    {
    }

    #region ITimeMinuteUpdateable Members

    public void OnMinuteUpdate(int minutes)
    {
        ShowMailIfAny();
    }

    #endregion

    #region IObjManager<Mail> Members

    public Mail Get(MailRef guidRef)
    {
        // An unknown ref logs a warning and returns null.
        if (_mailMap.ContainsKey(guidRef))
            return _mailMap[guidRef];
        else
            Debug.LogWarning("[MM] Could not find mail with guid " + guidRef.Id);
        return null;
    }

    #endregion

    public static List<Mail> MailObjects()
    {
        // Returns a new empty list on each call.
        List<Mail> list = new List<Mail>();
        return list;
    }
}
