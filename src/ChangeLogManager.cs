/*
 * Shows the configured change log once per new revision: entries are sorted by revision, and if
 * any is newer than the revision stored in PlayerPrefs, the whole log is queued as a notes dialog
 * and the stored revision moves forward.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeLogManager : MonoBehaviour
{
    public bool Enabled;

    public List<ChangeLog> changes;

    int _lastRevision;

    public void CallChangeLog()
    {
        if (!Enabled)
            return;

        bool hasNews = false;
        List<string> text = new List<string>();

        _lastRevision = PlayerPrefs.GetInt("chalgeLogRevision", 0);

        // Ascending order means the last PlayerPrefs write in the loop is the highest new
        // revision.
        changes.Sort(LogComparator);
        for (int i = 0; i < changes.Count; i++)
        {
            ChangeLog log = changes[i];
            text.Add(log.changes);
            text.Add(log.caption);
            if (log.relatedRevision > _lastRevision)
            {
                hasNews = true;
                PlayerPrefs.SetInt("chalgeLogRevision", log.relatedRevision);
            }
        }

        if (hasNews)
        {
            // Each entry was added as changes then caption, so reversing puts the newest entry
            // first with its caption above it: revisions 1 and 2 come out as caption 2, changes 2,
            // caption 1, changes 1.
            text.Reverse();

            Message msg = new Message();
            msg.caption = "Change Log".Localize(ELCategory.Notes);
            msg.text = text;
            msg.buttonYesText = "OK".Localize(ELCategory.Notes);
            msg.useNotesDialog = true;
            msg.localized = false;

            UIManager.messagePool.AddMessage(msg);
        }
    }

    static int LogComparator(ChangeLog lhs, ChangeLog rhs)
    {
        if (lhs.relatedRevision == rhs.relatedRevision)
            return 0;

        return lhs.relatedRevision < rhs.relatedRevision ? -1 : 1;
    }
}

[System.Serializable]
public class ChangeLog
{
    public int relatedRevision;
    public string caption;
    [Multiline(5)]
    public string changes;
}
