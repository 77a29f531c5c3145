using System;
using UnityEngine;

/// <summary>
/// Serializable reference to an Mail.
/// </summary>
[Serializable]
public class MailRef : GuidRef<Mail>
{
    public MailRef()
        : base()
    { }

    public MailRef(MailRef other)
        : base(other)
    { }

    public MailRef(string strGuid)
        : base(strGuid)
    { }
}
