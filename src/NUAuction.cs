/*
 * Runs a timed bidding panel for a company lot or a share lot. Init picks and sorts a bid list,
 * builds the bid buttons, the player row and a few AI rows. OnClickStart then starts a countdown
 * timer and an enemy timer that makes a random member bid. Each bid goes through Member.SetBid: it
 * raises LotPrice, restarts the countdown, deducts the amount from every member's remaining money
 * and fades out those who can no longer afford the smallest bid. When the countdown runs out or
 * Finish is pressed, OnTimer reports the last state and price to the auction. The nested classes
 * reach this panel through the static instance set by Init.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0649

public class NUAuction : NUBaseComponent
{
    /// <summary>
    /// Set by each Init. LotPriceCaption, MemberView and Member read the state, the bid list, the
    /// player and the member list through it, so it must point at the panel being shown.
    /// </summary>
    public static NUAuction instance;

    private AuctionBase Auction { get; set; }
    public AuctionHolder holder;

    [Header("Templates")] public GameObject memberItemGo;
    public GameObject bidButtonGo;

    [Header("Roots")] public Transform memberTableRootTr;
    public Transform lotPriceTr;
    public Transform bidButtonsRootTr;

    [Header("Labels")] public Text txtLotDescription;
    public Text txtMembers;
    public Text txtPrice;
    public Text txtYourBid;

    [Header("Common")] public Text lotName;
    public Text lotDescription;
    public Text txtCurrentPlayerMoney;
    public Image imgLotIcon;
    public Image imgGoodsIcon;
    public Button btnStart;
    public Text txtButtonStart;
    public GameObject goodsGo;
    private Member _player;
    private Member _lastActiveMember;

    public enum EState
    {
        Idle,
        EnemyBid,
        PlayerBid,
        Finished,
    }

    public List<Button> bidButtonsList = new List<Button>();
    private readonly List<Member> _memberList = new List<Member>();
    private readonly List<MemberView> _memberViewList = new List<MemberView>();
    /// <summary>
    /// Sorted ascending in Init. Index 0 is the smallest bid, which IsSolvency, PossibleBidList and
    /// the bid button order depend on.
    /// </summary>
    private List<float> _bidList;
    /// <summary>
    /// _timer is the countdown to the end of the lot and is restarted by each bid; _enemyTimer
    /// schedules the next AI bid.
    /// </summary>
    private Timer _timer;
    private Timer _enemyTimer;

    /// <summary>
    /// Rolled on each Init as timeBaseRate plus a random part of timeSpreadRate. It is the
    /// countdown length and the unit that scales each enemy thinking delay.
    /// </summary>
    public float ThinkingTime { get; private set; }

    public float startLotPrice;
    public float finishLotPrice;
    private float _lotPrice;
    /// <summary>
    /// The smallest bid button value, capped at 1000. AI members start with at least this much
    /// headroom.
    /// </summary>
    private float _minBidValue;

    public LotPriceCaption _lotPriceCaption;

    private EState _state;

    /// <summary>
    /// Every assignment refreshes the bid buttons: they are enabled unless the player made the last
    /// bid, so the player can't bid twice in a row. Finished also disables Start, stops the
    /// countdown and recolours the price caption.
    /// </summary>
    private EState State
    {
        get { return _state; }
        set
        {
            _state = value;
            bool bidButtonsState = _state != EState.PlayerBid;
            if (_state == EState.Finished)
            {
                bidButtonsState = false;
                btnStart.interactable = false;
                _timer.Enable = false;
                _lotPriceCaption.Update();
            }
            BidButtons = bidButtonsState;
        }
    }

    /// <summary>
    /// Wraps the price panel's fill image and price text. Update recolours it by state and runs
    /// whenever LotPrice or a Finished state is set.
    /// </summary>
    public class LotPriceCaption
    {
        private readonly Text txtPrice;
        private readonly Image img;

        public LotPriceCaption(Transform transform)
        {
            img = transform.FindChild("imgFillAmount").GetComponent<Image>();
            txtPrice = transform.FindChild("txtPrice").GetComponent<Text>();
        }

        /// <summary>
        /// Resets the fill to 0 on each call; NUAuction.Update sets it back to the countdown
        /// progress on the next frame while the countdown runs. In Finished the text keeps the last
        /// price and only the colour changes.
        /// </summary>
        public void Update()
        {
            Color color = Color.grey;
            AuctionHolder holder = instance.holder;
            EState state = instance._state;
            FillAmount = 0;
            switch (state)
            {
                case EState.Idle:
                    txtPrice.text = UIHelper.MoneyToString(instance.LotPrice);
                    break;
                case EState.EnemyBid:
                    color = holder.clrLotPriceEnemy;
                    txtPrice.text = UIHelper.MoneyToString(instance.LotPrice);
                    break;
                case EState.PlayerBid:
                    color = holder.clrLotPricePlayer;
                    txtPrice.text = UIHelper.MoneyToString(instance.LotPrice);
                    break;
                case EState.Finished:
                    color = holder.clrLotPriceIdle;
                    break;
            }
            img.color = color;
        }

        public float FillAmount
        {
            set { img.fillAmount = value; }
        }

    }

    /// <summary>
    /// True makes each button interactable only if the player's remaining money covers its bid.
    /// Buttons beyond the shorter of the two lists are untouched, and nothing changes before a
    /// player exists. False disables all buttons.
    /// </summary>
    private bool BidButtons
    {
        set
        {
            if (value)
            {
                if (_player != null)
                {
                    int btnListCount = Mathf.Min(instance._bidList.Count, bidButtonsList.Count);
                    for (int i = 0; i < btnListCount; i++)
                    {
                        if (bidButtonsList[i] != null)
                        {
                            bidButtonsList[i].interactable = _player.Money >= instance._bidList[i];
                        }
                    }
                }
            }
            else
            {
                foreach (Button btn in bidButtonsList)
                {
                    btn.interactable = false;
                }
            }
        }
    }

    private void AddBidButtons()
    {
        // Starts at 1000 and drops to the smallest bid. Bids {500, 2000} give 500, while {5000,
        // 10000} leave it at 1000.
        _minBidValue = 1000;
        bidButtonsRootTr.DeleteAllChildren();
        bidButtonsList.Clear();
        for (int i = 0, listLength = _bidList.Count; i < listLength; i++)
        {
            GameObject goBtn = Instantiate(bidButtonGo);
            Transform trBtn = goBtn.transform;
            trBtn.SetParent(bidButtonsRootTr, false);
            Button btn = trBtn.GetComponent<Button>();
            bidButtonsList.Add(btn);

            // A new event drops any listeners the template carried, so a click fires only this
            // button's bid.
            btn.onClick = new Button.ButtonClickedEvent();
            // Copied into a per-iteration local so each lambda captures its own value rather than
            // the shared loop counter.
            float bidValue = _bidList[i];
            btn.onClick.AddListener(() => SetPlayerBid(bidValue));
            if (_minBidValue > bidValue)
            {
                _minBidValue = bidValue;
            }

            Text txtBtn = trBtn.FindChild("txt").GetComponent<Text>();
            txtBtn.text = UIHelper.MoneyToString(bidValue);
        }
        // Buttons stay disabled until OnClickStart.
        BidButtons = false;
    }

    public float LotPrice
    {
        get { return _lotPrice; }
        set
        {
            _lotPrice = value;
            _lotPriceCaption.Update();
        }
    }

    /// <summary>
    /// Order matters here. Auction must be set before LocalizationChanged, which does nothing while
    /// it is null, and startLotPrice must be set before FillDescription, which prints it.
    /// </summary>
    public bool Init(AuctionShare auctionShare)
    {
        Auction = auctionShare;
        instance = this;

        // Company-type auctions use bidList and others use bidShareAuctionList. Sorting is
        // required by PossibleBidList's early exit and IsSolvency's first-element check.
        _bidList = Auction.Type == EAuctionType.Company ? new List<float>(holder.bidList) : new List<float>(holder.bidShareAuctionList);
        _bidList.Sort();

        _lotPriceCaption = new LotPriceCaption(lotPriceTr);

        LocalizationChanged();
        State = EState.Idle;
        _lotPriceCaption.Update();
        LotPrice = auctionShare.PriceStart;
        startLotPrice = auctionShare.PriceStart;
        finishLotPrice = auctionShare.PriceFinish;
        FillDescription(auctionShare);

        ThinkingTime = holder.timeBaseRate + holder.timeSpreadRate * Random.value;
        _timer = new Timer(ThinkingTime, OnTimer);
        _enemyTimer = new Timer(1.0f, OnTimerEnemy);

        memberTableRootTr.DeleteAllChildren();
        _memberList.Clear();
        _memberViewList.Clear();
        AddBidButtons();

        // The player goes into the view list but not into _memberList, so the enemy picker and the
        // removal loop in Member.SetBid never pick it.
        AddPlayer();

        // The named opponent can raise exactly up to the finish price: its headroom is the finish
        // price minus the current (start) price.
        AddChiefEnemy(finishLotPrice - LotPrice);

        // Other bidders' budget is a share of the finish price, capped to leave at least the
        // smallest bid below the finish and floored at zero. E.g. finish 100000 with rate 1.2
        // gives 120000, capped to 99000 when the smallest bid is 1000; rate 0.5 gives 50000, which
        // is kept.
        float enemyCompanyMoney = finishLotPrice * holder.memberMoneyByCheafEnemyRate;

        if (_bidList.Count > 0)
        {
            float firstBid = _bidList[0];
            if (enemyCompanyMoney > (finishLotPrice - firstBid))
            {
                enemyCompanyMoney = finishLotPrice - firstBid;
                enemyCompanyMoney = Mathf.Clamp(enemyCompanyMoney, 0, enemyCompanyMoney);
            }
        }

        // One plus a random offset, so at least one other bidder is requested. Fewer are added if
        // the pool runs short.
        int memberQuantity = 1 + Game.random.Range(0, 3);
        AddMembers(enemyCompanyMoney, memberQuantity);

        btnStart.interactable = true;
        txtButtonStart.text = "Start".Localize();

        return true;
    }

    /// <summary>
    /// Clearing Auction makes LocalizationChanged a no-op while the panel is hidden.
    /// </summary>
    public void Fini()
    {
        Auction = null;
    }

    /// <summary>
    /// Same setup as the share overload, but always with bidList, no named opponent, and up to four
    /// bidders budgeted on the full finish price.
    /// </summary>
    public bool Init(AuctionCompany auctionCompany)
    {
        Auction = auctionCompany;
        instance = this;

        _bidList = new List<float>(holder.bidList);
        _bidList.Sort();

        _lotPriceCaption = new LotPriceCaption(lotPriceTr);

        LocalizationChanged();
        State = EState.Idle;
        _lotPriceCaption.Update();
        LotPrice = auctionCompany.PriceStart;
        startLotPrice = auctionCompany.PriceStart;
        finishLotPrice = auctionCompany.PriceFinish;
        FillDescription(auctionCompany);

        ThinkingTime = holder.timeBaseRate + holder.timeSpreadRate * Random.value;
        _timer = new Timer(ThinkingTime, OnTimer);
        _enemyTimer = new Timer(1.0f, OnTimerEnemy);

        memberTableRootTr.DeleteAllChildren();
        _memberList.Clear();
        _memberViewList.Clear();
        AddBidButtons();

        AddPlayer();
        AddMembers(finishLotPrice, 4);

        btnStart.interactable = true;
        txtButtonStart.text = "Start".Localize();

        return true;
    }
    
    /// <summary>
    /// Called after every bid so the countdown starts over; the lot ends only after a full quiet
    /// period.
    /// </summary>
    public void ResetTimer()
    {
        _timer.Reset();
    }

    private void HideAllBids()
    {
        foreach (MemberView mv in _memberViewList)
        {
            mv.HideBid();
        }
    }

    /// <summary>
    /// Draws a budget around realLotPrice, using memberMoneyBaseRate as the base share and the rest
    /// as the spread. It then subtracts the current LotPrice so the result is headroom above the
    /// price. E.g. price 100000 and rate 0.8 give a base of 80000 and a spread of 20000.
    /// </summary>
    private float GetRndMemberMoney(float realLotPrice)
    {
        float memberMoneyBaseRateTo1 = Mathf.Clamp01(1 - holder.memberMoneyBaseRate);
        float memberMoneyBaseValue = realLotPrice * holder.memberMoneyBaseRate;
        float memberMoneySpreadValue = realLotPrice * memberMoneyBaseRateTo1;
        float val = MathHelper.GetValueWithRndSpread(memberMoneyBaseValue, memberMoneySpreadValue);
        return val - LotPrice;
    }

    private void AddPlayer()
    {
        // Member money is headroom over the current lot price, not cash: the player's is their
        // cash minus LotPrice.
        _player = new Member(Game.personPool.Hero(), Game.player.Money - LotPrice, true);
        AddMemberView(_player, true);
    }

    private void AddChiefEnemy(float finishPrice)
    {
        Person person = Game.personPool.PersonByRef(holder.opponentShareHolder);
        Member member = new Member(person, finishPrice, false);
        _memberList.Add(member);
        AddMemberView(member);
    }

    /// <summary>
    /// Takes oligarchs who are not family and, on share lots, removes the named opponent so it
    /// isn't added twice. It then shuffles them and adds up to memberQuantity of them.
    /// </summary>
    private void AddMembers(float finishPrice, int memberQuantity)
    {
        List<Person> members = Game.personPool.PersonsOfGroup(Person.EGroup.Oligarch);
        members.RemoveAll(x => x.group.IsSet(Person.EGroup.Family));
        if (Auction.Type == EAuctionType.Share)
        {
            Person enemy = Game.personPool.PersonByRef(holder.opponentShareHolder);
            members.Remove(enemy);
        }

        members.RndPermutation();
        for (int i = 0, l = Mathf.Min(memberQuantity, members.Count); i != l; i++)
        {
            float memberMoney = GetRndMemberMoney(finishPrice);
            // Floored at _minBidValue so a low random draw still leaves a starting budget.
            if (memberMoney < _minBidValue)
            {
                memberMoney = _minBidValue;
            }
            Member member = new Member(members[i], memberMoney, false);
            _memberList.Add(member);
            AddMemberView(member);
        }
    }

    private void UpdateMemberViewList(float dt)
    {
        foreach (MemberView mv in _memberViewList)
        {
            mv.Update(dt);
        }
    }

    /// <summary>
    /// Member rows animate every frame; the timers advance only between Start and the finish.
    /// </summary>
    public void Update()
    {
        float dt = Game.RealDeltaTime;

        UpdateMemberViewList(dt);

        if (!_timer.Enable)
        {
            return;
        }
        _timer.Update(dt);
        // Checked again because _timer.Update may have finished the lot through OnTimer, which
        // disables the countdown, and the enemy must not bid afterwards.
        if (_timer.Enable)
        {
            _enemyTimer.Update(dt);
        }

        // The price caption's fill tracks the countdown progress.
        SetFillAmountLotPriceCaption(_timer.Progress);
    }

    private void SetFillAmountLotPriceCaption(float val)
    {
        _lotPriceCaption.FillAmount = val;
    }

    /// <summary>
    /// Does nothing once every enemy has dropped out of _memberList.
    /// </summary>
    public void OnTimerEnemy()
    {
        if (!IsEnemyActive)
        {
            return;
        }
        SetEnemyBid();
    }

    private bool IsEnemyActive
    {
        get { return _memberList.Count > 0; }
    }

    /// <summary>
    /// Picks a random enemy other than the last bidder, so no enemy bids twice in a row, then a
    /// random bid among those it can afford. If no one qualifies, no bid is made and no thinking
    /// delay is scheduled from here.
    /// </summary>
    private void SetEnemyBid()
    {
        var memberList = new List<Member>(_memberList);
        memberList.Remove(_lastActiveMember);
        if (memberList.Count == 0)
        {
            return;
        }

        int rndMemberId = Random.Range(0, memberList.Count);
        Member member = memberList[rndMemberId];
        var possibleBidList = member.PossibleBidList;
        if (possibleBidList.Count == 0)
        {
            return;
        }
        int bidRndId = Random.Range(0, possibleBidList.Count);
        float bidMoney = possibleBidList[bidRndId];
        member.SetBid(bidMoney);

        StartEnemyThinking();
    }

    /// <summary>
    /// Ignored before Start and after the finish, when the countdown is disabled. After a player
    /// bid, an enemy reply is scheduled.
    /// </summary>
    public void SetPlayerBid(float bidMoney)
    {
        if (!_timer.Enable)
        {
            return;
        }
        _player.SetBid(bidMoney);

        StartEnemyThinking();
    }

    /// <summary>
    /// Passes the current State, which records whether the player or an enemy bid last, together
    /// with the final price. It then locks the panel and clears Auction so later localization
    /// refreshes skip it.
    /// </summary>
    public void OnTimer()
    {
        Auction.Finish(State, LotPrice);
        State = EState.Finished;
        Auction = null;
    }

    /// <summary>
    /// Fills the localized template placeholders with the share percentage and the company name;
    /// share lots carry no tooltip.
    /// </summary>
    private void FillDescription(AuctionShare auction)
    {
        imgLotIcon.sprite = AuctionManager.Holder.imgShare;
        goodsGo.SetActive(false);
        var sb = new StringBuilder();
        sb.AppendLine("{share} shares of {MainGameCompany}".Localize());
        sb.Replace("{share}", UIHelper.IntPercentToString(auction.Share));
        sb.Replace("{MainGameCompany}", "MainGameCompany".Localize());
        lotName.text = sb.ToString();
        
        sb = new StringBuilder();
        sb.Append("Start price is: {startPrice}".Localize());
        sb.Replace("{startPrice}", UIHelper.MoneyToString(startLotPrice));
        lotDescription.text = sb.ToString();
        NUToolTip tooltip = lotDescription.GetComponent<NUToolTip>();
        tooltip.enabled = false;
    }

    /// <summary>
    /// Replace runs over the whole builder, so {startPrice} and {quantity} are also filled inside
    /// the profit text if it holds them.
    /// </summary>
    private void FillDescription(AuctionCompany auction)
    {
        StationCompany company = auction.Company;
        imgLotIcon.sprite = company.Icon;
        imgGoodsIcon.sprite = company.ProductIcon;
        goodsGo.SetActive(true);
        lotName.text = company.Name.Localize(ELCategory.Items).ToUpper().SetColor(UIHelper.ClrHighlight);

        var sb = new StringBuilder();
        sb.Append("Start price is: {startPrice}".Localize(ELCategory.GameLogic));
        sb.AppendLine(string.Empty);
        sb.AppendLine(company.ProfitToString);
        sb.Replace("{startPrice}", UIHelper.MoneyToString(startLotPrice));
        sb.Replace("{quantity}", auction.Company.Goods.QuantityPerWeek.ToString());

        string addStr = company.AgglomerationInfo;
        if (!string.IsNullOrEmpty(addStr))
        {
            sb.Append(addStr);
        }

        lotDescription.text = sb.ToString();
        _lotPriceCaption.Update();

        var tooltip = lotDescription.GetComponent<NUToolTip>();
        // The agglomeration tooltip is shown only when the company has agglomeration info;
        // otherwise the tooltip component is disabled.
        if (!string.IsNullOrEmpty(addStr))
        {
            sb = new StringBuilder();
            sb.AppendLine("Agglomeration effect".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
            sb.Append("This property will produce more if you own suitable buildings in this or nearby city".Localize(ELCategory.Tooltip));
            tooltip.text = sb.ToString();
            tooltip.isLocalized = true;
        }
        else
        {
            tooltip.enabled = false;
        }
    }

    private string GetDebugFinishLotPrice()
    {
        var sb = new StringBuilder("\n");
        sb.Append("Enemy target price: ");
        sb.Append(UIHelper.MoneyToString(finishLotPrice).SetColor(Color.cyan));
        return sb.ToString();
    }

    /// <summary>
    /// One button serves as both Start and Finish. In Idle it starts both timers and enables
    /// bidding. While bidding it ends the lot at once and reports it as EnemyBid whatever the last
    /// bid was. Finished ignores clicks.
    /// </summary>
    public void OnClickStart()
    {
        switch (_state)
        {
            case EState.Idle:
                _timer.Enable = true;

                StartEnemyThinking();

                txtButtonStart.text = "Finish".Localize();
                BidButtons = true;
                State = EState.EnemyBid;
                break;
            case EState.EnemyBid:
            case EState.PlayerBid:
                State = EState.EnemyBid;
                OnTimer();
                break;
            case EState.Finished:
                break;
        }
    }

    /// <summary>
    /// No enemy bid is scheduled once the price exceeds the finish price. Otherwise the delay is
    /// ThinkingTime times the base rate plus a random part of the spread, shaped by the curve at
    /// the price's progress from start to finish. E.g. start 100, finish 300 and price 200 give
    /// progress 0.5.
    /// </summary>
    private void StartEnemyThinking()
    {
        if (LotPrice > finishLotPrice)
        {
            return;
        }
        float deltaTotalMoney = finishLotPrice - startLotPrice;
        float currentProgress = 0;
        // Guards against a start price equal to the finish price; progress then stays 0.
        if (deltaTotalMoney.IsNotZero())
        {
            currentProgress = (LotPrice - startLotPrice) / deltaTotalMoney;
        }
        currentProgress = Mathf.Clamp01(currentProgress);
        float timeBase = holder.timeEnemyThinkingBaseRate;
        float timeSpread = holder.timeEnemyThinkingSpreadRate * holder.timeEnemyThinkingCurve.Evaluate(currentProgress);
        timeSpread *= Random.value;
        timeBase += timeSpread;

        _enemyTimer.Duration = ThinkingTime * timeBase;
        _enemyTimer.Enable = true;
    }

    /// <summary>
    /// Instantiates a row from the template under the member table; the player row gets a distinct
    /// bid panel colour.
    /// </summary>
    private void AddMemberView(Member member, bool isPlayer = false)
    {
        GameObject memberItem = Instantiate(memberItemGo);
        Transform memberItemTr = memberItem.transform;
        memberItemTr.SetParent(memberTableRootTr, false);
        var mv = new MemberView(member, memberItem, this);
        _memberViewList.Add(mv);
        if (isPlayer)
        {
            mv.SetPlayer();
        }
    }

    /// <summary>
    /// Drives one member row's fades through a small state machine on its own timer.
    /// PreparedForStart waits 0.2 s, DisabledToEnabled fades the icon in over 0.3 s, Bid holds for
    /// 0.7 s, and EnabledToDisabled fades the row to minAlpha over 2 s. Active and Disabled leave
    /// the timer as it is.
    /// </summary>
    class MemberView
    {
        private const float ConstTimePreparedForStart = 0.2f;
        private const float ConstTimeDisabledToEnabled = 0.3f;
        private const float ConstTimeEnabledToDisabled = 2f;
        private const float ConstTimeBidAction = 0.7f;
        private const float minAlpha = 0.2f;
        
        public enum EViewState
        {
            PreparedForStart,
            DisabledToEnabled,
            Active,
            Bid,
            EnabledToDisabled,
            Disabled,
        }

        private readonly GameObject _rootGo;
        private readonly GameObject _bidGo;
        private readonly Text _txtBid;

        private readonly CanvasGroup _canvGrp;
        private readonly CanvasGroup _canvGrpIcon;
        private readonly Member _member;
        private readonly Timer _timer;
        private EViewState _viewState;

        public MemberView(Member member, GameObject go, NUAuction nuAuction)
        {
            _member = member;
            // Back reference that Member.SetBid uses to drive this row.
            _member.view = this;
            _rootGo = go;
            Transform tr = go.transform;
            _canvGrp = tr.GetComponent<CanvasGroup>();
            _canvGrpIcon = tr.FindChild("imgIcon").GetComponent<CanvasGroup>();
            _bidGo = tr.FindChild("panelBid").gameObject;
            _txtBid = tr.FindChild("panelBid/txt").GetComponent<Text>();

            Image icon = tr.FindChild("imgIcon").GetComponent<Image>();
            icon.sprite = member.Icon;
            Text memberName = tr.FindChild("panelName/txt").GetComponent<Text>();
            memberName.text = member.Name;
            Text memberMoney = tr.FindChild("panelDebugMoney/txt").GetComponent<Text>();
            // Debug option: shows the member's absolute budget by adding the current lot price
            // back to its headroom.
            if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.showAuctionMembersMoney)
            {
                memberMoney.text = UIHelper.MoneyToString(member.Money + nuAuction.LotPrice);
            }
            else
            {
                memberMoney.transform.parent.gameObject.SetActive(false);
            }

            _bidGo.SetActive(false);
            _canvGrp.alpha = 1;
            _canvGrpIcon.alpha = 0;

            _timer = new Timer(0.5f, OnTimer);

            ViewState = EViewState.PreparedForStart;
        }
        
        public EViewState ViewState
        {
            get { return _viewState; }
            set
            {
                _viewState = value;
                switch (_viewState)
                {
                    case EViewState.PreparedForStart:
                        _timer.Duration = ConstTimePreparedForStart;
                        _timer.Enable = true;
                        break;
                    case EViewState.DisabledToEnabled:
                        _timer.Duration = ConstTimeDisabledToEnabled;
                        _timer.Enable = true;
                        break;
                    case EViewState.Bid:
                        _timer.Duration = ConstTimeBidAction;
                        _timer.Enable = true;
                        break;
                    case EViewState.EnabledToDisabled:
                        _timer.Duration = ConstTimeEnabledToDisabled;
                        _timer.Enable = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Timer callback that moves to the next state and snaps alpha to its final value, since
        /// Update only animates while the timer runs.
        /// </summary>
        private void OnTimer()
        {
            switch (ViewState)
            {
                case EViewState.PreparedForStart:
                    ViewState = EViewState.DisabledToEnabled;
                    break;
                case EViewState.DisabledToEnabled:
                    ViewState = EViewState.Active;
                    _canvGrpIcon.alpha = 1;
                    break;
                case EViewState.EnabledToDisabled:
                    ViewState = EViewState.Disabled;
                    _canvGrp.alpha = minAlpha;
                    break;
                case EViewState.Bid:
                    ViewState = EViewState.Active;
                    _canvGrpIcon.alpha = 1;
                    break;
            }
        }

        public void Update(float dt)
        {
            _timer.Update(dt);
            if (!_timer.Enable)
            {
                return;
            }
            switch (ViewState)
            {
                case EViewState.DisabledToEnabled:
                    _canvGrpIcon.alpha = _timer.Progress;
                    break;
                case EViewState.EnabledToDisabled:
                    // Row alpha goes from 1 down to minAlpha: progress 0 gives 1, 0.5 gives 0.6
                    // and 1 gives 0.2.
                    _canvGrp.alpha = minAlpha + (1-minAlpha) * (1 - _timer.Progress);
                    break;
                case EViewState.Bid:
                    break;

            }

        }

        public void HideBid()
        {
            _bidGo.SetActive(false);
        }

        public void SetPlayer()
        {
            Transform tr = _rootGo.transform;
            Image img = tr.FindChild("panelBid").GetComponent<Image>();
            // Tints the player's bid panel semi-transparent green to tell it apart from the other
            // rows.
            img.color = UIHelper.GetColor(0, 255, 0, 100);
        }

        public void SetBid(float money)
        {
            _txtBid.text = UIHelper.MoneyToString(money);
            _bidGo.SetActive(true);
            // Sets the panel state again after Member.SetBid has deducted the money, so the bid
            // buttons are rechecked against the player's reduced headroom.
            instance.State = _member.IsPlayer ? EState.PlayerBid : EState.EnemyBid;
        }
    }

    /// <summary>
    /// Holds one bidder's remaining headroom above the current price. Each bid lowers every
    /// member's headroom by the same amount, including the bidder's own.
    /// </summary>
    class Member
    {
        public MemberView view;

        private readonly Person _person;
        private float _money;

        public Member(Person person, float money, bool isPlayer)
        {
            _person = person;
            Money = money;
            IsPlayer = isPlayer;
        }

        public bool IsPlayer { get; private set; }
        public Sprite Icon
        {
            get { return _person.Icon; }
        }

        public string Name { get { return _person.Name.GetShortPersonName().Localize(ELCategory.Name); } }

        public float Money
        {
            get { return _money; }
            // Floors at zero: Clamp(v, 0, v) returns 0 for any negative v and v otherwise.
            private set { _money = Mathf.Clamp(value, 0, value); }
        }

        /// <summary>
        /// True when the headroom covers the smallest bid; false if there are no bids at all.
        /// </summary>
        private bool IsSolvency
        {
            get
            {
                if (instance._bidList.Count == 0)
                {
                    return false;
                }
                return _money >= instance._bidList[0];
            }
        }

        /// <summary>
        /// The prefix of the sorted bid list that the headroom covers; the loop stops at the first
        /// bid it can't afford.
        /// </summary>
        public List<float> PossibleBidList
        {
            get
            {
                var list = new List<float>();
                foreach (float f in instance._bidList)
                {
                    if (_money >= f)
                    {
                        list.Add(f);
                    }
                    else
                    {
                        break;
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// The first State assignment runs before the deductions. MemberView.SetBid sets it again
        /// afterwards, so the buttons end up reflecting the new money.
        /// </summary>
        public void SetBid(float money)
        {
            instance.State = IsPlayer ? EState.PlayerBid : EState.EnemyBid;
            instance.LotPrice += money;
            instance._lastActiveMember = this;
            instance.ResetTimer();
            instance.HideAllBids();

            Member player = instance._player;
            player.Money -= money;

            List<Member> memberList = instance._memberList;

            foreach (Member member in memberList)
            {
                member.Money -= money;
            }

            // Loops in reverse so Remove does not shift the indices still to visit. The bidder
            // stays even if it is now insolvent and can drop out on a later bid.
            for (int i = memberList.Count - 1; i >= 0; i--)
            {
                var member = memberList[i];
                if (member == instance._lastActiveMember)
                {
                    continue;
                }

                if (!member.IsSolvency)
                {
                    member.view.ViewState = MemberView.EViewState.EnabledToDisabled;
                    memberList.Remove(member);
                }
            }

            // The player is outside _memberList, so it is checked here. The Active test keeps a
            // fading or faded row from restarting its fade.
            if (!player.IsSolvency && player.view.ViewState == MemberView.EViewState.Active)
            {
                player.view.ViewState = MemberView.EViewState.EnabledToDisabled;
            }

            view.ViewState = MemberView.EViewState.Bid;
            view.SetBid(money);
        }
    }

    /// <summary>
    /// Shows the player's actual cash, not the headroom; skipped while no auction is bound.
    /// </summary>
    public void LocalizationChanged()
    {
        if (Auction == null)
        {
            return;
        }
        txtLotDescription.text = Auction.Type == EAuctionType.Company ? "Company lot".Localize() : "Shares lot".Localize();
        txtMembers.text = "Members".Localize();
        txtPrice.text = "Current price".Localize();
        txtYourBid.text = "Your bid".Localize();

        float money = Game.player.Money;
        var sb = new StringBuilder("Your money".Localize());
        sb.Append(": ");
        sb.Append(UIHelper.MoneyToString(money).SetColor(UIHelper.ClrHighlight));
        txtCurrentPlayerMoney.text = sb.ToString();
    }
}
