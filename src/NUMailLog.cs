/*
 * Builds the mail list panel and shows the selected mail's detail pane. UpdateMailBox is the entry
 * point: it destroys the previous rows, sorts the mails newest first, and clones a hidden template
 * row for each one. It then selects the first row. _itemMap links each row GameObject to the mail
 * it shows, and that map is how a selection finds its mail again. MakeCurrent moves the highlight
 * between rows and hands the chosen mail to the NUMail detail component.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUMailLog : NUBaseComponent
{
    private const string MailItemTemplate = "Main/BottomPart/Row0/LeftPart/ListArea/Mask/MailVList/MailItem";
    private const string MailBoxIsEmpty = "Main/BottomPart/Row0/LeftPart/MailBoxIsEmpty";
    
    private GameObject	_currentItem;
    /// <summary>
    /// Keys are the cloned rows and values identify their mails. _clear destroys every key, and
    /// UpdateItemInfo looks rows up here.
    /// </summary>
    private readonly Dictionary<GameObject, MailRef> _itemMap = new Dictionary<GameObject, MailRef>();

    [UsedImplicitly]
    public void Awake()
    {
        Init();
    }

    private void Init()
    {
    }

    /// <summary>
    /// Clones the template row under the template's own parent, so rows sit in the same list. It
    /// fills in the subject and the date, and it registers the row in _itemMap.
    /// </summary>
    private GameObject CreateItem(Mail mail)
    {
        Transform templateTransform = transform.FindChild(MailItemTemplate);
        Transform tr = Instantiate(templateTransform);
        tr.SetParent(templateTransform.transform.parent);
        tr.localScale = Vector3.one;
        GameObject item = tr.gameObject;
        item.SetActive(true);

        string localizedMailSubject = mail.data.subject.Localize();
        // When the mail has no values of its own, a fresh empty list is used.
        WariantFList values = mail.values ?? new WariantFList();
        Quest quest = Game.questManager.QuestByRef(mail.data.quest);
        // A mail tied to a known quest also gets that quest's replacements added, expanded against
        // the localized subject.
        if (quest != null)
        {
            var w = new Wariant(quest.replacements);
            w.ExpandByBracketedValues(localizedMailSubject);
            values.Add(w);
        }

        // Each quest counter's current count is written under "@" plus the counter's name before
        // the subject text is expanded.
        foreach (KeyValuePair<QuestCounterRef, QuestCounter> pair in Game.questManager.QuestCounters())
        {
            VValueInt value = values.Value<VValueInt>("@" + pair.Value.name);
            value.value = pair.Value.counter;
        }

        string localizedItemText = localizedMailSubject;
        localizedItemText = values.ApplyToText(localizedItemText, true);
        string txtName = localizedItemText;
        txtName = values.ApplyToText(txtName, true);
        Text mailName = item.transform.FindChild("ItemSelection/MailName").GetComponent<Text>();
        mailName.text = values.ApplyToText(txtName, true);
        Text time = item.transform.FindChild("ItemSelection/Right/Time").GetComponent<Text>();
        // The date is startDate moved forward by creationDay days. For example, with creationDay
        // 2.5 it lands two and a half days after the start.
        time.text = GameTimeLine.startDate.AddDays(mail.creationDay).ToString();

        _itemMap[item] = new MailRef(mail.data.guid.strGuid);
        return item;
    }

    /// <summary>
    /// A null item hides the detail pane's parent. A non-null item must be a row created by
    /// CreateItem, otherwise the dictionary indexer throws.
    /// </summary>
    private void UpdateItemInfo(GameObject item)
    {
        var mailDetail = transform.FindChild("Main/BottomPart/Row0/RightPart/NUMail");
        if (mailDetail == null)
            return;
        var go = mailDetail.gameObject;

        bool haveValue = (item != null);
        go.transform.parent.gameObject.SetActive(haveValue);
        if (!haveValue)
            return;

        MailRef mailRef = _itemMap[item];
        var nuMailDialog = go.GetComponent<NUMail>();
        if (nuMailDialog != null)
        {
            var mail = Game.mailManager.Get(mailRef);
            nuMailDialog.Init(mail);
        }
    }

    /// <summary>
    /// Clears _currentItem first, so MakeCurrent never tries to dim a row destroyed here.
    /// </summary>
    private void _clear()
    {
        _currentItem = null;
        foreach (GameObject item in _itemMap.Keys)
        {
            Destroy(item);
        }
        _itemMap.Clear();
    }

    /// <summary>
    /// Orders mails newest first. For example, with a.creationDay 3 and b.creationDay 5 the result
    /// is 1, so a goes after b. Days closer together than 0.0001 count as equal.
    /// </summary>
    private static int MailTimeComparator(Mail a, Mail b)
    {
        if (Math.Abs(a.creationDay - b.creationDay) < 0.0001f)
            return 0;
        return (a.creationDay < b.creationDay) ? 1 : -1;
    }

    public void UpdateMailBox()
    {
        _clear();

        var mails = Game.mailManager.Mails();
        mails.Sort(MailTimeComparator);

        GameObject goMailBoxIsEmpty = transform.FindChild(MailBoxIsEmpty).gameObject;
        // The empty-box notice is shown only when there are no mails. In that case the detail pane
        // is hidden too.
        goMailBoxIsEmpty.SetActive(mails.Count == 0);
        if (mails.Count == 0)
        {
            UpdateItemInfo(null);
            return;
        }

        GameObject firstItem = null;
        // Rows are created in sorted order, so firstItem is the newest mail.
        foreach (Mail mail in mails)
        {
            GameObject item = CreateItem (mail);
            if (firstItem == null)
                firstItem = item;
        }
        
        MakeCurrent(firstItem);
    }

    /// <summary>
    /// A null argument is ignored. Otherwise the old row's ItemSelection image is made fully
    /// transparent and the new row's is made opaque, and then the detail pane is refreshed.
    /// </summary>
    private void MakeCurrent(GameObject go)
    {
        if (go == null)
            return;
        
        if (_currentItem != null)
        {
            Image selectionImage = _currentItem.transform.FindChild("ItemSelection").GetComponent<Image>();
            Color c = selectionImage.color;
            c.a = 0.0f;
            selectionImage.color = c;
        }

        _currentItem = go;
        Image selectedImage = _currentItem.transform.FindChild("ItemSelection").GetComponent<Image>();
        Color c2 = selectedImage.color;
        c2.a = 1.0f;
        selectedImage.color = c2;

        UpdateItemInfo(_currentItem);
    }

    [UsedImplicitlyAttribute]
    public void OnItemClicked(GameObject go)
    {
        MakeCurrent(go);
    }
}
