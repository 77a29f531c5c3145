/*
 * Runs an NPC conversation panel. The dialog adds lines through AddSay, which only queues them.
 * Update then turns queued items into UI rows one at a time, with a short pause after each
 * non-button line, and scrolls to the bottom. Numbered choice rows are registered in _keyMap so
 * that both digit keys and clicks resolve to a choice id. That id is passed to the dialog on the
 * next Update, after the current choice rows are removed. StartChat, StopChat and the Show*
 * forwarders connect the dialog to the outer UI, which sets the notification delegates.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUChat : NUBaseComponent
{
  /// <summary>
  /// Path, relative to this component, of the hidden row that every new line is cloned from; clones
  /// are placed beside it under the same parent.
  /// </summary>
  private const string LineTemplate = "Main/ScrollArea/Mask/Rows/Line";
  private const float MarginHor = 32f;
  private const float ParagraphOffset = 16f;
  /// <summary>
  /// Seconds between a non-immediate StopChat and the StopChatNotification call, measured in real
  /// time.
  /// </summary>
  private const float StopChatTimeout = 0.75f;
  /// <summary>
  /// Seconds of real time to wait after showing any line except a Button before the next queued
  /// line is shown.
  /// </summary>
  private const float SayTimeout = 0.33f;

  public Color colorOlderNpc = new Color(0.4f, 0.4f, 0.4f);
  public Color colorNpc = new Color(0.1f, 0.1f, 0.1f);
  public Color colorMe = new Color(0.35f, 0.18f, 0.1f);
  public Color colorButton = new Color(0.6f, 0.1f, 0.1f);
  public Color colorDisabledButton = new Color(0.8f, 0.8f, 0.8f);

  private Dialog _activeDialog;
  private int _nextSayId = 1;
  public int retValue = 0;

  private Dictionary<int, SayQueueItem> _keyMap = new Dictionary<int, SayQueueItem>();
  private readonly List<Say> _said = new List<Say>();

  private Queue<SayQueueItem> _sayQueue = new Queue<SayQueueItem>();

  public GameObject div;

  private int _variantToChoose = -1;

  private bool _stopChat;
  private float _stopChatTimeout;
  private float _nextSayTimeout;

  private bool _scrollDownOnceMore;

  public delegate void OnChatStopped();

  private Person _person;

  public Sprite personIcon;
  private Say _firstButton;

  public OnChatStopped StopChatNotification { get; set; }

  public delegate void OnShowPersonStats();
  public delegate void OnShowQuest(string qid);
  public delegate void OnShowTownQuests(string orgName);
  public delegate void OnShowOrgQuests(string orgName);

  public delegate void OnUpdateReputation();

  public delegate void OnShowBankCreditPanel();
  public delegate void OnShowBankDepositPanel();
  public delegate void OnShowBankOps();
  public delegate void OnShowJail();
  public delegate Bank OnGetCurrentBank();

  public delegate void OnShowInventory(Inventory inventory);

  public delegate void OnShowItemChooser();

  public delegate void OnHideLeftPanel();

  public OnShowPersonStats ShowPersonStatsNotification { get; set; }
  public OnShowQuest ShowQuestNotification { get; set; }
  public OnShowTownQuests ShowTownQuestsNotification { get; set; }
  public OnShowOrgQuests ShowOrgQuestsNotification { get; set; }
  public OnUpdateReputation UpdateReputationNotification { get; set; }
  public OnShowBankCreditPanel ShowBankCreditPanelNotification { get; set; }
  public OnShowBankDepositPanel ShowBankDepositPanelNotification { get; set; }
  public OnShowBankOps ShowBankOpsNotification { get; set; }
  public OnGetCurrentBank GetCurrentBankNotification { get; set; }
  public OnShowJail ShowJailNotification { get; set; }
  public OnShowInventory ShowInventoryNotification { get; set; }
  public OnShowItemChooser ShowItemChooserNotification { get; set; }
  public OnHideLeftPanel HideLeftPanelNotification { get; set; }

  public Dialog CurrentDialog
  {
    get { return _activeDialog; }
  }

  [UsedImplicitly]
  private void Awake()
  {
    // Colors set in the inspector are replaced on Awake by the shared GUI context values, so the
    // field initializers only matter until then.
    colorOlderNpc = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.dialogOlderSentenceColor;
    colorNpc = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.dialogSentenceColor;
    colorMe = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.dialogIssuedVariantColor;
    colorButton = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.dialogVariantColor;
    colorDisabledButton = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.dialogGrayedVariantColor;
  }

  /// <summary>
  /// Data for one line waiting in _sayQueue; it is also kept in _keyMap so a click or key press can
  /// find the choice id and its requirement texts.
  /// </summary>
  private struct SayQueueItem
  {
    public Say.Type sayType;
    public int num;
    public string text;
    public int id;
    public Sprite icon;

    public List<string> positiveExplains;
    public List<string> negativeExplains;

    public bool IsButton
    {
      get { return sayType == Say.Type.Button || sayType == Say.Type.DisabledButton; }
    }
  }

  /// <summary>
  /// A row that has been shown. Its id is the queued item's id, which OnLineclicked uses to match
  /// the row back to a _keyMap entry.
  /// </summary>
  public class Say
  {
    public enum Type
    {
      NpcText,
      MyText,
      Button,
      DisabledButton,
    }

    public Type type;
    public GameObject obj;
    public int id;

    public Say(Type type_, GameObject obj_, int id_)
    {
      type = type_;
      obj = obj_;
      id = id_;
    }
  }

  /// <summary>
  /// Destroys every row from the first row of the current choice block to the end of _said, then
  /// clears _keyMap so no removed choice can still be picked.
  /// </summary>
  public void RemoveButtons()
  {
    if (_firstButton != null)
    {
      int index = _said.IndexOf(_firstButton);
      for (int i = index; i < _said.Count; ++i)
      {
        Destroy(_said[i].obj);
      }
      _said.RemoveRange(index, _said.Count - index);
      _firstButton = null;
      _keyMap.Clear();
    }
  }

  /// <summary>
  /// Empties the panel: it destroys all rows, drops lines still in the queue and restarts row
  /// naming from 1. _stopChat is cleared only here.
  /// </summary>
  public void Reset()
  {
    for (int i = 0; i < _said.Count; ++i)
    {
      Destroy(_said[i].obj);
    }

    _said.Clear();
    _sayQueue.Clear();
    _keyMap.Clear();

    _firstButton = null;
    _nextSayId = 1;
    _stopChat = false;
    personIcon = null;
    retValue = 0;
  }

  /// <summary>
  /// Only queues the line; Update creates at most one row per frame, so text appears with
  /// SayTimeout pacing.
  /// </summary>
  public void AddSay(Say.Type sayType, int num, string text, int id, Sprite icon, List<string> posExplain = null, List<string> negExplain = null)
  {
    _sayQueue.Enqueue(new SayQueueItem
      {
        sayType = sayType,
        num = num,
        text = text,
        id = id,
        icon = icon,
        positiveExplains = posExplain,
        negativeExplains = negExplain
      }
    );
  }

  private void CreateSay(SayQueueItem sayItem)
  {
    // The template row is found by path every time and cloned; the clone is parented to the
    // template's parent, so rows stack in the same layout.
    Transform tmpl = transform.FindChild(LineTemplate);
    Transform tf = Instantiate(tmpl);
    tf.SetParent(tmpl.transform.parent);
    tf.localScale = Vector3.one;
    GameObject go = tf.gameObject;
    go.name = "Say " + _nextSayId;
    go.SetActive(true);

    ++_nextSayId;
    Say lastSay = _said.Count > 0 ? _said[_said.Count - 1] : null;
    // Rows without an icon hide the Icon child and show EmptyIcon, which keeps the text position
    // the same as rows with an icon.
    if (sayItem.icon != null)
    {
      Image hero = go.transform.FindChild("Icon/Image").GetComponent<Image>();
      hero.sprite = sayItem.icon;
    } else
    {
      GameObject empty = go.transform.FindChild("EmptyIcon").gameObject;
      GameObject icon = go.transform.FindChild("Icon").gameObject;
      icon.SetActive(false);
      empty.SetActive(true);
    }
    Text textObj = go.transform.FindChild("TextBlock/Text").GetComponent<Text>();
    textObj.text = sayItem.text;
    // NpcText uses colorNpc, MyText uses colorMe, Button uses colorButton, and any other type,
    // which is DisabledButton, uses colorDisabledButton.
    Color textColor = sayItem.sayType == Say.Type.NpcText
                        ? colorNpc
                        : sayItem.sayType == Say.Type.MyText ? colorMe : sayItem.sayType == Say.Type.Button ? colorButton : colorDisabledButton;
    textObj.color = textColor;

    Image textBlock = go.transform.FindChild("TextBlock").GetComponent<Image>();
    Color tmpC = textBlock.color;
    // Only choice rows get a faint background (alpha 0.15); text rows keep a transparent block.
    tmpC.a = sayItem.IsButton ? 0.15f:0.0f;
    textBlock.color = tmpC;

    Button button = go.GetComponent<Button>();
    NUToolTip tip = go.GetComponent<NUToolTip>();
    if (sayItem.IsButton)
    {
      button.interactable = true;
      GameObject tab = go.transform.FindChild("Tab").gameObject;
      tab.SetActive(true);
      GameObject num = go.transform.FindChild("TextBlock/Num").gameObject;
      num.SetActive(true);
      Text numText = num.GetComponent<Text>();
      numText.color = textColor;
      numText.text = sayItem.num + ". ";

      // Only numbers 1 to 9 are registered, and only the first item with a given number. Key
      // presses and clicks both go through this map, so any other number can be shown but not
      // chosen.
      if (sayItem.num > 0 && sayItem.num < 10 && !_keyMap.ContainsKey(sayItem.num))
      {
        _keyMap.Add(sayItem.num, sayItem);
      }

      // Builds the tooltip body, with positive requirements in green and then negative ones in
      // red, one per line. For example, positive "A" and negative "B" give the green A, a newline,
      // then the red B.
      string str = string.Empty;
      if( sayItem.positiveExplains != null )
        foreach( var explanation in sayItem.positiveExplains )
        {
          str += ( ( string.IsNullOrEmpty( str ) ) ? string.Empty : "\n" ) + "<color=#77BB77>" + explanation + "</color>";
        }
      if (sayItem.negativeExplains != null)
        foreach (var explanation in sayItem.negativeExplains)
        {
          str += ((string.IsNullOrEmpty(str)) ? string.Empty : "\n") + "<color=#BB7777>" + explanation + "</color>";
        }

      tip.enabled = !string.IsNullOrEmpty(str);
      if( tip.enabled )
      {
        tip.text = "Requirements:".Localize(ELCategory.GameLogic) + "\n" + str;
        tip.isLocalized = true;
      }
      
    } else
    {
      tip.enabled = false;
      button.interactable = false;
      // A text row ends any earlier choice block, so its numbers stop responding. The div object
      // is moved after the new row.
      _keyMap.Clear();
      div.transform.SetAsLastSibling();
    }

    // When the player's own line appears, every earlier row's text moves 10% toward colorOlderNpc.
    // Rows that have lived through several player lines fade further. The new row is added
    // afterwards, so it keeps colorMe.
    if (sayItem.sayType == Say.Type.MyText)
    {
      GameObject tab = go.transform.FindChild("Tab").gameObject;
      tab.SetActive(true);
      for (int i = 0; i < _said.Count; ++i)
      {
        Text txt = _said[i].obj.transform.FindChild("TextBlock/Text").GetComponent<Text>();
        txt.color = Color.Lerp(txt.color, colorOlderNpc, 0.1f);
      }
    }

    Say say = new Say(sayItem.sayType, go, sayItem.id);
    _said.Add(say);

    // lastSay was read before the add, so this marks a button that directly follows a text row as
    // the start of a block for RemoveButtons. When _said was empty, no start is recorded.
    if (sayItem.IsButton && lastSay != null && lastSay.type != Say.Type.Button && lastSay.type != Say.Type.DisabledButton)
    {
      _firstButton = say;
    }

    // Dialog actions related to node
    if (sayItem.sayType == Say.Type.NpcText && sayItem.id != -1)
    {
      // Node actions run only after the NPC line's row exists; id -1 marks a line with no dialog
      // node.
      _activeDialog.PerformActionsForNode(sayItem.id);
    }
  }

  private Say SayByObject(GameObject obj)
  {
    for (int i = 0; i < _said.Count; ++i)
    {
      if (_said[i].obj == obj)
      {
        return _said[i];
      }
    }
    return null;
  }

  /// <summary>
  /// Maps a clicked row to its choice number by matching the row's id against the registered items,
  /// then handles it the same way as a key press.
  /// </summary>
  public void OnLineclicked(GameObject go)
  {
    if (_activeDialog == null)
    {
      return;
    }

    Say referencedSay = SayByObject(go);
    foreach (var tuple in _keyMap.Values)
    {
      if (tuple.id == referencedSay.id)
      {
        _processClick(tuple.num);
        break;
      }
    }
  }

  private void _processClick(int num)
  {
    if (!_keyMap.ContainsKey(num))
    {
      return;
    }

    SayQueueItem item = _keyMap[num];
    // Picking a disabled choice does not advance the dialog. If it has negative requirements, they
    // are listed in an info dialog after a blank line, one per line, each ending with a period.
    if( item.sayType == Say.Type.DisabledButton )
    {
      if (item.negativeExplains != null && item.negativeExplains.Count > 0)
      {
        System.Text.StringBuilder str = new System.Text.StringBuilder();
        str.AppendLine();
        for (int i = 0, n = item.negativeExplains.Count; i < n; ++i)
        {
          str.Append( item.negativeExplains[i] );
          str.Append( ".\n" );
        }

        UIManager.instance.InfoDialog.Show("Requirements not met".Localize(ELCategory.GameLogic), "Requirements".Localize(ELCategory.GameLogic), str.ToString(), "Continue".Localize(ELCategory.GameLogic), null, null, null);
      }
    } else
    {
      // The choice is only recorded here; Update applies it, so the rows are changed outside the
      // click handler.
      _variantToChoose = item.id;
    }
  }

  private void ScrollDown()
  {
    // The canvas is rebuilt before and after moving the scrollbar to 0 (the bottom), so the new
    // row is counted in the content height.
    Canvas.ForceUpdateCanvases();
    ScrollRect rect = transform.FindChild("Main/ScrollArea").GetComponent<ScrollRect>();
    rect.verticalScrollbar.value = 0.0f;
    Canvas.ForceUpdateCanvases();
    // Requests one more scroll on the next Update, which resets the flag, in case the layout
    // changes size again after this frame.
    _scrollDownOnceMore = true;
  }

  public void Update()
  {
    if (_activeDialog != null)
    {
      if (_scrollDownOnceMore)
      {
        ScrollDown();
        _scrollDownOnceMore = false;
      }

      if (Input.anyKeyDown)
      {
        // Checks Alpha0 to Alpha9 and acts only on the first key found down this frame; keys with
        // no registered choice are ignored.
        for (int i = 0; i < 10; ++i)
        {
          if (Input.GetKeyDown(KeyCode.Alpha0 + i))
          {
            if (_keyMap.ContainsKey(i))
            {
              _processClick(i);
            }
            break;
          }
        }
      }

      if (_variantToChoose != -1)
      {
        // The choice rows are removed before ChooseVariant, so lines the dialog adds in response
        // appear after the text, not after the old buttons.
        int idx = _variantToChoose;
        _variantToChoose = -1;
        RemoveButtons();
        _activeDialog.ChooseVariant(idx);
      }

      // Wait a little before displaying next comment
      if (_nextSayTimeout > 0.0f && _nextSayTimeout > Time.realtimeSinceStartup)
      {
        // While waiting, this returns early, so neither the queue nor the stop timer is checked
        // during the pause.
        return;
      }
      _nextSayTimeout = 0.0f;

      if (_sayQueue.Count > 0)
      {
        SayQueueItem item = _sayQueue.Dequeue();
        CreateSay(item);

        // Buttons set no delay, so a block of choices appears one row per frame. DisabledButton
        // rows do set the delay.
        if (item.sayType != Say.Type.Button)
        {
          _nextSayTimeout = Time.realtimeSinceStartup + SayTimeout;
        }

        ScrollDown();
      }

      // Once the stop time has passed, the notification is sent. _stopChat stays set here and is
      // cleared only by Reset.
      if (_stopChat && _stopChatTimeout < Time.realtimeSinceStartup)
      {
        _stopChatTimeout = 0;
        if (StopChatNotification != null)
        {
          StopChatNotification();
        }
      }
    }
  }

  public bool StartChat(Dialog dialog, Person person)
  {
    // The dialog is stored before Reset. personIcon is assigned after Reset, because Reset clears
    // it.
    _activeDialog = dialog;

    Reset();
    _person = person;

    // Copies the person's dialog arguments, or starts an empty list, and sets the "person" value
    // to this person's id and name before the values are applied and passed to the dialog.
    WariantFList varList = person.dialogWArgs != null ? new WariantFList(person.dialogWArgs) : new WariantFList();
    varList.Value<VValuePersonRef>("person").value = new PersonRef { personUID = person.UID, personName = person.name };
    varList.ApplyValues();

    personIcon = person.portrait.obj;

    return _activeDialog.Start(varList, this);
  }

  /// <summary>
  /// Clears the rows and restarts the dialog set by the last StartChat; it needs StartChat to have
  /// run first.
  /// </summary>
  public bool RestartChat()
  {
    Reset();
    return _activeDialog.Restart();
  }

  public void StopChat(bool stopImmediately)
  {
    // Repeated calls are ignored until Reset, so the first call decides the delay.
    if (_stopChat)
    {
      return;
    }

    _stopChat = true;
    // An immediate stop sets time 0, so the next Update sends the notification; otherwise it is
    // sent 0.75 s of real time later.
    _stopChatTimeout = stopImmediately
                     ? 0.0f
                     : Time.realtimeSinceStartup + StopChatTimeout;

    if (_person != null)
    {
      // Marks the person as talked to and drops the reference, so this flag is set at most once
      // per StartChat.
      _person.group |= Person.EGroup.TalkedTo;
      _person = null;
    }
  }

  public void UpdateQuestFinishers()
  {
    if (_activeDialog != null)
    {
      // Current choices are removed first so the dialog can queue a new set of quest-finisher
      // choices.
      RemoveButtons();
      _activeDialog.UpdateQuestFinishers();
    }
  }

  /// <summary>
  /// This and the following methods let dialog actions reach the outer UI: each calls its delegate
  /// only when one is set and does nothing otherwise.
  /// </summary>
  public void ShowPersonStats()
  {
    if (ShowPersonStatsNotification != null)
    {
      ShowPersonStatsNotification();
    }
  }

  public void ShowQuest(string questId)
  {
    if (ShowQuestNotification != null)
    {
      ShowQuestNotification(questId);
    }
  }

  public void ShowTownQuests(string orgName)
  {
    if (ShowTownQuestsNotification != null)
    {
      ShowTownQuestsNotification(orgName);
    }
  }

  public void ShowOrganizationQuests(string orgName)
  {
    if (ShowOrgQuestsNotification != null)
    {
      ShowOrgQuestsNotification(orgName);
    }
  }

  public void ShowInventory(Inventory inventory)
  {
    if (ShowInventoryNotification != null)
    {
      ShowInventoryNotification(inventory);
    }
  }

  public void ShowItemChooser()
  {
    if (ShowItemChooserNotification != null)
    {
      ShowItemChooserNotification();
    }
  }

  public void ShowCreditPanel()
  {
    if (ShowBankCreditPanelNotification != null)
    {
      ShowBankCreditPanelNotification();
    }
  }

  public void ShowDepositPanel()
  {
    if (ShowBankDepositPanelNotification != null)
    {
      ShowBankDepositPanelNotification();
    }
  }

  public void ShowBankOperations()
  {
    if (ShowBankOpsNotification != null)
    {
      ShowBankOpsNotification();
    }
  }

  public void ShowJail()
  {
    if (ShowJailNotification != null)
    {
      ShowJailNotification();
    }
  }

  public void HideLeftPanel()
  {
    if (HideLeftPanelNotification != null)
    {
      HideLeftPanelNotification();
    }
  }

  public Bank GetCurrentBank()
  {
    // Returns null when no handler is set, so callers must handle a missing bank.
    return GetCurrentBankNotification != null ? GetCurrentBankNotification() : null;
  }

  public void UpdateReputation()
  {
    if (UpdateReputationNotification != null)
    {
      UpdateReputationNotification();
    }
  }
}
