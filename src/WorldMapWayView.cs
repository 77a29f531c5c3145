/*
 * Scene object for a locked railroad between two towns; tapping its lock opens a dialog for buying
 * the license. InitWay binds it to its way cell data, fills the dialog arguments and the tooltip,
 * and subscribes to state changes so the object hides once the way is unlocked. Input reaches it
 * through the tappable holder set up in Awake, and both tap and selection pass on the same button
 * controller.
 */
using UnityEngine;
using System;

/// <summary>
/// Class, containing info about all WayItems in wayObject on current map.
/// Holds wayId for full way, and setis it to controller on initialization
/// </summary>
[Serializable]
public class WorldMapWayView : MonoBehaviour, IVisitable, ISelectable
{
    public int from;
    public int to;

    private WayCellData _wayCellData;
    private float _unlockPrice;
    private HoverableComponent _hoverable;
    private ButtonController _button;

    /// <summary>
    /// A TappableHolder component is required here; both its visit and selection targets point at
    /// this view.
    /// </summary>
    void Awake ()
    {
        _hoverable = GetComponent<HoverableComponent> ();
        if (_hoverable != null) {
            _hoverable.Enabled = true;
        }
        TappableHolder holder = GetComponent<TappableHolder> ();
        holder.visitableItem = this;
        holder.selectableItem = this;
    }

    private void Start () {
        transform.SetParent (WorldMapScene.instance.wayObjectRootTr, false);
    }

    /// <summary>
    /// Must run before input arrives, since it creates the button that Accept and Set pass on.
    /// </summary>
    public void InitWay (WayCellData wayCell)
    {
        _button = new ButtonController (OnLockButtonClick);
        _wayCellData = wayCell;
        _wayCellData.SetChangeStateDelegate (OnWayStateChange);

        WorldMapNode fromNode = Game.wmNodeManager.GetNode (_wayCellData.from);
        WorldMapNode toNode = Game.wmNodeManager.GetNode (_wayCellData.to);

        _unlockPrice = wayCell.unlockPrice;

        // Arguments the dialog reads: both town names, the price in whole units and whether
        // unlocking is allowed.
        WariantFList dialogWarg = new WariantFList();
        dialogWarg.Value<VValueTownRef>("srcTown", true).value = new TownRef (fromNode.Town.Name);
        dialogWarg.Value<VValueTownRef>("dstTown", true).value = new TownRef (toNode.Town.Name);
        dialogWarg.Value<VValueInt>("price", true).value = (int)_unlockPrice;
        dialogWarg.Value<VValueBool>("isUnlockAllowed", true).value = _wayCellData.isUnlockAllowed;
        dialogWarg.ApplyValues();

        ConversationData conversation = _wayCellData.conversation;
        // Existing dialog arguments are merged with the new ones rather than replaced.
        if ( conversation != null ) {
            if ( conversation.dialogWArgs != null ) {
                conversation.dialogWArgs.Merge (dialogWarg);
            } else {
                conversation.dialogWArgs = dialogWarg;
            }
        }

        NUToolTip toolTip = transform.GetComponent<NUToolTip>();
        toolTip.text = "To unlock the railroad click on this lock and purchase a license".Localize(ELCategory.GameLogic) + "\n" + 
            "License cost:".Localize(ELCategory.GameLogic) + " " + UIHelper.MoneyToString (wayCell.unlockPrice, true, false, false).SetColor (UIHelper.ClrHighlight);
        toolTip.isLocalized = true;

        // Applies the current state once, so a way that is already unlocked hides at once.
        OnWayStateChange(_wayCellData.IsUnlocked);
    }

    /// <summary>
    /// The lock is shown only while the way is locked.
    /// </summary>
    private void OnWayStateChange (bool state)
    {
        this.gameObject.SetActive(!state);
    }

    /// <summary>
    /// Does nothing while the train is moving or when there is no conversation. The speaker is the
    /// way's own person, or else the pool's clerk, who is created from the conversation data the
    /// first time and given an organization.
    /// </summary>
    private void OnLockButtonClick ()
    {
        ConversationData conversation = this._wayCellData.conversation;
        if (conversation != null && !WorldMap.instance.IsTrainMoving) {
            PersonRef personRef = _wayCellData.person;
            if (personRef == null || personRef.personUID == -1) {
                personRef = Game.personPool.FRAClercRef ();
                if (personRef.personUID == -1) {
                    Person p = Game.personPool.ApplyBuildingData (null, conversation, null);
                    p.org = new OrganizationRef ("Federal Railroad Administration");
                    personRef.personUID = p.UID;
                    personRef.personName = p.name;
                }
            }

            Person person = Game.personPool.PersonById (personRef.personUID);
            if(!conversation.dialogData.IsEmpty())
                person.dialog = conversation.dialogData;
              
            person.dialogWArgs = conversation.dialogWArgs;

            // Dialog result 0 does nothing; 1 buys the license only if unlocking is allowed and
            // the player has at least the price; 2 unlocks without charging.
            UIManager.instance.PersonDialog.Show (person, default(ETownBuilding), new DialogResultInt((result, value) => {
                switch (value) {
                case 0:
                        break;
                case 1:
                        if (_wayCellData.isUnlockAllowed && Game.player.Money >= _unlockPrice) {
                            Game.player.ChangeMoney (-_unlockPrice, EPayment.UnlockRoad, true, false);
                            _wayCellData.Unlock ();
                        }
                    break;
                case 2:
                        _wayCellData.Unlock ();
                    break;
                }
            }));

            UIManager.instance.PersonDialog.CloseButtonShown = true;
        }
    }
    
    public void OnDestroy ()
    {
        if (_wayCellData != null) {
            // Unsubscribes from the way data so state changes stop reaching this object.
            _wayCellData.ClearDelegate ();
        }
        
        Destroy (gameObject);
    }
	
    public void Accept(IVisitor visitor, Vector3 hitPoint)
    {
        visitor.Visit(this._button);
    }

    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
    {
        selectionVisitor.Select(this._button);
    }
}
