/*
 * Keeps the authored MailData list on a prefab and checks the mails' guids for duplicates every
 * time Unity serializes or deserializes the component. On the first repeated guid it resets that
 * mail's guid and stops scanning, so at most one duplicate is fixed per pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component for holding list of available mails
/// </summary>
[Serializable]
public class MailDataHolder : MonoBehaviour, ISerializationCallbackReceiver
{
    public List<MailData> mails;

    void _checkAndFixGuids()
    {
        HashSet<string> guidSet = new HashSet<string>();
        foreach (var mail in mails)
        {
            if (guidSet.Contains(mail.guid.strGuid))
            {
                Debug.Log("<color=blue>Mail " + mail.name + " has duplicated GUID, fixed</color>");
                mail.guid.Reset();
                break;
            }
            guidSet.Add(mail.guid.strGuid);
        }
    }

	public void OnBeforeSerialize()
    {
        _checkAndFixGuids();
    }
 
    public void OnAfterDeserialize()
    {
        _checkAndFixGuids();
    }
}
