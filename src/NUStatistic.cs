/*
 * Builds a monthly money report panel from the economy manager's payment statistics.
 * FillStatisticContentItemList sums all-time debet and credit over every stored month, keeps a few
 * recent months other than the current one, fills the date dropdown and wraps each month in a
 * ContentHolder. Each ContentHolder groups payment types into captioned ContentItems, which add
 * their sums back into the holder through static fields set just before they are built.
 * OnClickCombobox picks the holder matching the dropdown index and UpdateInfo rebuilds every
 * visible row from scratch. Init must run first, since OnClickCombobox and UpdateInfo read
 * _monthReportList and _currentMonthReport.
 */
using System.Collections.Generic;
using pair = System.Collections.Generic.KeyValuePair<EPayment, PaymentRecord>;

using UnityEngine;
using UnityEngine.UI;

public class NUStatistic : NUBaseComponent
{
	/// <summary>
	/// One month's report: cash and bank figures copied from that month's Cash and Bank records,
	/// plus Debet and Credit totals that start at zero and are filled only by the ContentItem
	/// constructors below.
	/// </summary>
	public class ContentHolder
	{
		public float Debet { get; set; }

		public float Credit { get; set; }

		public float CurrentMoney { get; private set; }

		public float BankDeposit { get; private set; }

		public float BankCredit { get; private set; }

		public List<ContentItem> ContentItemList { get; private set; }

		public ContentHolder(PaymentStatistic monthReport)
		{
			Game.economyManager.statistic.UpdateBankAndCash();

			ContentItemList = new List<ContentItem>();
			// ContentItem's constructor reads these static fields, so they must be set before any
			// ContentItem is created; afterwards they keep pointing at the most recently built
			// holder.
			ContentItem.contentHolder = this;
			ContentItem.paymentStatistic = monthReport;

			PaymentRecord bankItem = monthReport.GetRecord(EPayment.Bank);
			// The Bank record's credit and debet are shown as loan and deposit balances, and the
			// Cash record's debet as current money.
			BankCredit = bankItem.credit;
			BankDeposit = bankItem.debet;

			PaymentRecord cashItem = monthReport.GetRecord(EPayment.Cash);
			CurrentMoney = cashItem.debet;

			// One list is reused for every category; this works because ContentItem only iterates
			// it inside its constructor and keeps no reference.
			List<EPayment> rangeList = new List<EPayment>();
			string caption = string.Empty;
			//************************
			rangeList.Clear();
			// Captions are localization keys; ContentItem localizes and upper-cases them.
			caption = "Quests activity";
			rangeList.Add(EPayment.QuestCargo);
			rangeList.Add(EPayment.QuestPessangers);
			rangeList.Add(EPayment.QuestWanted);
			rangeList.Add(EPayment.QuestOther);
			ContentItemList.Add(new ContentItem(caption, rangeList));

			//************************
			rangeList.Clear();
			caption = "Trading";
			rangeList.Add(EPayment.Goods);
			rangeList.Add(EPayment.Items);
			ContentItemList.Add(new ContentItem(caption, rangeList));

			//************************
			rangeList.Clear();
			caption = "Investment activity";
			rangeList.Add(EPayment.StationCompany);
			rangeList.Add(EPayment.BankCreditPercents);
			rangeList.Add(EPayment.BankDepositPercents);
			ContentItemList.Add(new ContentItem(caption, rangeList));

			//************************
			rangeList.Clear();
			caption = "Crew maintenacne";
			rangeList.Add(EPayment.CharacterHire);
			rangeList.Add(EPayment.CharacterHealing);
			rangeList.Add(EPayment.CharacterJail);
			ContentItemList.Add(new ContentItem(caption, rangeList));

			//************************
			rangeList.Clear();
			caption = "Train maintenance";
			rangeList.Add(EPayment.CarriageRepair);
			rangeList.Add(EPayment.CarriageUpgrade);
			rangeList.Add(EPayment.CarriageTrade);
			ContentItemList.Add(new ContentItem(caption, rangeList));

			//************************
			rangeList.Clear();
			caption = "Other";
			rangeList.Add(EPayment.Fee);
			rangeList.Add(EPayment.Loot);
			rangeList.Add(EPayment.UnlockRoad);
			rangeList.Add(EPayment.BribesOnRoad);
            rangeList.Add(EPayment.SubscriptionEconomyNews);
            ContentItemList.Add(new ContentItem(caption, rangeList));

		}



	}
	public class ContentSubItem
	{
	    public ContentSubItem(PaymentRecord payment)
	    {
	        Payment = payment;
	    }

	    public PaymentRecord Payment { get; private set; }
	}


	/// <summary>
	/// One collapsible category row with its per-payment sub-rows and summed columns.
	/// </summary>
	public class ContentItem
	{
		public static ContentHolder contentHolder;
		public static PaymentStatistic paymentStatistic;

		public ContentItem(string caption, IEnumerable<EPayment> rangeList)
		{
			Caption = caption.Localize(ELCategory.GameLogic).ToUpper();

			PaymentStatistic ps = paymentStatistic;

			contentItemList = new List<ContentSubItem>();
			foreach (EPayment type in rangeList)
			{
				PaymentRecord record = ps.GetRecord(type);

				// Types with both sides zero are dropped unless the debug flag asks for empty
				// lines. Example: QuestCargo debet 100, QuestWanted credit 30, the rest zero gives
				// two sub-items, FullDebet 100 and FullCredit 30.
				if ((record.debet.IsZero() && record.credit.IsZero()) && !SpecialModifiersDebugFlags.Context.showEmptyLinesInStatistic)
				{
					continue;
				}
				contentItemList.Add(new ContentSubItem(record));
				FullDebet += record.debet;
				FullCredit += record.credit;
			}
			// Holder totals are sums over categories only, so Cash and Bank, which belong to no
			// category, never reach the Total row.
			contentHolder.Debet += FullDebet;
			contentHolder.Credit += FullCredit;
		}

		/// <summary>
		/// Defaults to false, so categories start collapsed; it lives on the holder, so open state
		/// survives redraws and month switches.
		/// </summary>
		public bool IsOpen { get; set; }
		public string Caption { get; private set; }
		public float FullDebet { get; private set; }
		public float FullCredit { get; private set; }
		public List<ContentSubItem> contentItemList;
	}

    public Text txtDate;

    public Text txtDebetCaption;

    public Text txtCreditCaption;

    public Text txtTotalCaption;

    public Text txtTotalDebet;

    public Text txtTotalCredit;

    public Text txtTotalAllCaption;

    public Text txtTotalAllDebet;

    public Text txtTotalAllCredit;

    public Text txtEmptyStat;

    public Button btnLeft;

    public Button btnRight;

    public GameObject panelEmptyStat;

    public GameObject panelMain;

    public GameObject itemGoTotalItem;

    public GameObject itemGoHeader;

    public GameObject itemGo;

    public GameObject itemHorLineGo;

    public GameObject itemHorSpaceGo;

    public GameObject itemHorGo;

    public GameObject itemGoTotal;

    public GameObject itemGoNet;

    public Transform rootTr;

    public Transform rootTotalTr;

    public Transform rootHeaderTr;

    public Dropdown comboboxDate;

    public Color clrPositive;

    public Color clrNegative;

    public Color clrEmpty;

	public Color clrHeaderBg;

	public Color clrCaption;

	public Color clrCaption2;

	public Sprite imgItemOpen;

    public Sprite imgItemClose;



    /// <summary>
    /// Built in the same order as the dropdown options, so comboboxDate.value indexes it directly.
    /// </summary>
    private List<ContentHolder> _monthReportList;

    private ContentHolder _currentMonthReport;

    /// <summary>
    /// Caps how many reversed entries are examined, not how many months are shown.
    /// </summary>
    [Range(1, 6)]
    public int maxListSize = 6;

    private void FillStatisticContentItemList()
    {


        txtEmptyStat.text = "Empty statistic".Localize();
        // Unlike the dropdown, this all-time sum covers every month in the map, including the
        // current one and those beyond maxListSize.
        float allDebet = 0;
        float allCredit = 0;


        List<PaymentStatistic> statisticList = new List<PaymentStatistic>();

        
        foreach (KeyValuePair<string, PaymentStatistic> psKvp in Game.economyManager.statistic.PaymentStatisticMap)
        {
            foreach (pair recordKvp in psKvp.Value.PaymentRecordMap)
            {
                EPayment type = recordKvp.Value.type;
                // None, Cash and Bank are balances rather than income or spending, so they are
                // left out of the all-time sums.
                if (type == EPayment.None || type == EPayment.Cash || type == EPayment.Bank)
                {
                    continue;
                }
                allDebet += recordKvp.Value.debet;
                allCredit += recordKvp.Value.credit;
            }
            statisticList.Add(psKvp.Value);
        }

        // Cleared first so repeated Init calls don't stack total rows.
        rootTotalTr.DeleteAllChildren();

        string temp = string.Empty;
        string temp2 = string.Empty;
        string temp3 = string.Empty;

		temp = "By all time".Localize(ELCategory.GameLogic).ToUpper();
		// A zero total leaves the cell blank rather than showing "-".
		temp2 = allDebet.IsNotZero() ? MoneyToStr(allDebet).SetColor(GetColor(true)) : string.Empty;
        temp3 = allCredit.IsNotZero() ? MoneyToStr(allCredit).SetColor(GetColor(false)) : string.Empty;
        AddTotalItem(temp, temp2, temp3);



        statisticList.Reverse();

        List<PaymentStatistic> tempStatisticList = new List<PaymentStatistic>();
        var currentMonth = Game.timeLine.Date;
        // The current month is skipped after the cap is applied, so the result can be one short.
        // Example: 8 months, maxListSize 6, and the current month among the first 6 leaves 5
        // entries.
        for (int i = 0, count = Mathf.Min(maxListSize, statisticList.Count); i < count; i++)
        {
            PaymentStatistic item = statisticList[i];
            if (item.Date.Year == currentMonth.Year && item.Date.Month == currentMonth.Month)
            {
                continue;
            }
            tempStatisticList.Add(item);
        }
        statisticList = tempStatisticList;



        // Returns before _monthReportList and _currentMonthReport are rebuilt, leaving only the
        // empty panel active.
        if (statisticList.Count == 0)
        {

            panelEmptyStat.SetActive(true);
            panelMain.SetActive(false);
            return;
        }


        panelEmptyStat.SetActive(false);
        panelMain.SetActive(true);


        List<Dropdown.OptionData> tempList = new List<Dropdown.OptionData>();
        foreach (PaymentStatistic item in statisticList)
        {
            tempList.Add(new Dropdown.OptionData(item.DateToString()));
        }
        comboboxDate.options = tempList;

        _monthReportList = new List<ContentHolder>();
        foreach (PaymentStatistic monthReport in statisticList)
        {
            _monthReportList.Add(new ContentHolder(monthReport));
        }

        // Selects the holder for the dropdown's present value and draws it.
        OnClickCombobox();


    }

    private Color GetColor(bool isPositive)
    {
        return isPositive ? clrPositive : clrNegative;
    }

    public void OnClickCombobox()
    {
        _currentMonthReport = _monthReportList[comboboxDate.value];
      
        UpdateInfo();

        // Index 0 is the first entry after reversal. With 3 months, value 0 disables Right and
        // value 2 disables Left, since Left raises the index and Right lowers it.
        btnRight.interactable = comboboxDate.value != 0;
        btnLeft.interactable = comboboxDate.value != _monthReportList.Count - 1;

    }

    /// <summary>
    /// Only changes the dropdown value; the view redraws only when OnClickCombobox runs.
    /// </summary>
    public void OnClickButtonLeft()
    {
        comboboxDate.value += 1;

    }

     public void OnClickButtonRight()
    {
        comboboxDate.value -= 1;
  
    }

    private void Localize()
    {

    }



    private void AddHorSpace()
    {
        var tr = Instantiate(itemHorSpaceGo).transform;
        tr.SetParent(rootTr, false);
    }



    private void AddHorLine(Transform rootTransform = null)
    {
        var tr = Instantiate(itemHorLineGo).transform;
        if (rootTransform == null)
        {
            rootTransform = rootTr;
        }
        tr.SetParent(rootTransform, false);
    }

    /// <summary>
    /// The prefab must contain txtCaption, txtDebet, txtCredit and panelToolTip children; rows go
    /// under rootTr unless another parent is given, and the tooltip is disabled when no text is
    /// passed.
    /// </summary>
    private void AddSimpleHeaderItem(GameObject pref, string text, string debet, string credit, Transform rootTransform = null, string txtToolTip = "")
    {
        var tr = Instantiate(pref).transform;
        if (rootTransform == null)
        {
            rootTransform = rootTr;
        }

        tr.SetParent(rootTransform, false);

        Text txtLogItemCaption = tr.FindChild("txtCaption").GetComponent<Text>();
        txtLogItemCaption.text = text;

        Text txtDebet = tr.FindChild("txtDebet").GetComponent<Text>();
        txtDebet.text = debet;

        Text txtCredit = tr.FindChild("txtCredit").GetComponent<Text>();
        txtCredit.text = credit;


        NUToolTip toolTip = tr.FindChild("panelToolTip").GetComponent<NUToolTip>();
        if (!string.IsNullOrEmpty(txtToolTip))
        {
            toolTip.text = txtToolTip;
            toolTip.isLocalized = true;
        }
        else
        {
            toolTip.enabled = false;
        }

    }



    /// <summary>
    /// Rows always go under rootTotalTr and carry no tooltip.
    /// </summary>
    private void AddTotalItem(string txt, string valLeft, string valRight = "")
    {
        var tr = Instantiate(itemGoTotalItem).transform;
        tr.SetParent(rootTotalTr, false);

        Text txtLogItemCaption = tr.FindChild("txtCaption").GetComponent<Text>();
        txtLogItemCaption.text = txt;

        Text txtDebet = tr.FindChild("txtDebet").GetComponent<Text>();
        txtDebet.text = valLeft;

        Text txtCredit = tr.FindChild("txtCredit").GetComponent<Text>();
        txtCredit.text = valRight;
    }

    /// <summary>
    /// A closed header shows the category sums; an open one blanks them and lists its sub-rows
    /// beneath it.
    /// </summary>
    private void AddHeaderItem(ContentItem headerItem)
    {
        var header = Instantiate(itemGoHeader).transform;
        header.SetParent(rootTr, false);

        Image img = header.FindChild("imgIcon").GetComponent<Image>();
        img.sprite = headerItem.IsOpen ? imgItemOpen : imgItemClose;

        string debet = headerItem.IsOpen ? string.Empty : MoneyToStr(headerItem.FullDebet);
        string credit = headerItem.IsOpen ? string.Empty : MoneyToStr(headerItem.FullCredit);
        SetItemContent(header, headerItem.Caption, debet, credit);

        Button btn = header.GetComponent<Button>();

        // A fresh event replaces any listeners from the prefab before the toggle is added; a click
        // flips IsOpen and rebuilds the whole panel.
        btn.onClick = new Button.ButtonClickedEvent();
        btn.onClick.AddListener(() =>
        {
            headerItem.IsOpen = !headerItem.IsOpen;
            UpdateInfo();
        });

        if (!headerItem.IsOpen)
        {
            return;
        }

        foreach (ContentSubItem item in headerItem.contentItemList)
        {
            AddItem(item);
        }
    }

    /// <summary>
    /// The row is instantiated before the context lookup, so with no context it stays in the list
    /// with the prefab's own texts.
    /// </summary>
    private void AddItem(ContentSubItem item)
    {
        var tr = Instantiate(itemGo).transform;
        tr.SetParent(rootTr, false);

        SpecialModifiersEconomyContext context = SpecialModifiersEconomy.Context;
        PaymentStatisticContext ctx = context.GetPaymentContext(item.Payment.type);
        if (ctx == null)
        {
            return;
        }
        SetItemContent(tr, ctx.Name.Localize(ELCategory.GameLogic), MoneyToStr(item.Payment.debet), MoneyToStr(item.Payment.credit), ctx.toolTipText.Localize(ELCategory.Tooltip));
    }

    /// <summary>
    /// Clears rootTr and rootHeaderTr, then draws: current money, bank credit and deposit when
    /// non-zero, column titles, non-empty categories, then Total and net rows.
    /// </summary>
    public void UpdateInfo()
    {
        Localize();
        rootTr.DeleteAllChildren();

        rootHeaderTr.DeleteAllChildren();
        string caption = "Current money statistic".Localize(ELCategory.GameLogic).SetColor(clrCaption2);
        string debet = MoneyToStr(_currentMonthReport.CurrentMoney);
        string toolTip = "Current money statistic tooltip".Localize(ELCategory.Tooltip);
        // The caption goes in the debet slot and the amount in the credit slot, with the caption
        // slot left empty.
        AddSimpleHeaderItem(itemGoTotal, string.Empty, caption, debet, rootHeaderTr, toolTip);
        if (_currentMonthReport.BankCredit.IsNotZero())
        {
            caption = "Bank credit statistic".Localize(ELCategory.GameLogic).SetColor(clrCaption2);
            debet = MoneyToStr(_currentMonthReport.BankCredit);
            toolTip = "Bank credit tooltip".Localize(ELCategory.Tooltip);
            AddSimpleHeaderItem(itemGoTotal, string.Empty, caption, debet, rootHeaderTr, toolTip);
        }

        if (_currentMonthReport.BankDeposit.IsNotZero())
        {
            caption = "Bank deposit statistic".Localize(ELCategory.GameLogic).SetColor(clrCaption2);
            debet = MoneyToStr(_currentMonthReport.BankDeposit);
            toolTip = "Bank deposit tooltip".Localize(ELCategory.Tooltip);
            AddSimpleHeaderItem(itemGoTotal, string.Empty, caption, debet, rootHeaderTr, toolTip);
        }


        AddHorLine(rootHeaderTr);
        caption = "debet_stats".Localize(ELCategory.GameLogic).ToUpper().SetColor(clrCaption);
        string credit = "credit_stats".Localize(ELCategory.GameLogic).ToUpper().SetColor(clrCaption);
        AddSimpleHeaderItem(itemGoTotal, string.Empty, caption, credit, rootHeaderTr);
        AddHorLine(rootHeaderTr);

        foreach (var contentItem in _currentMonthReport.ContentItemList)
        {
            if (contentItem.contentItemList.Count > 0 || SpecialModifiersDebugFlags.Context.showEmptyLinesInStatistic)
            {
                AddHeaderItem(contentItem);
            }
        }

        caption = "Total".Localize(ELCategory.GameLogic).ToUpper();
        debet = MoneyToStr(_currentMonthReport.Debet).SetColor(GetColor(true));
        credit = MoneyToStr(_currentMonthReport.Credit).SetColor(GetColor(false));
        AddSimpleHeaderItem(itemGoTotal, caption, debet, credit);

        // Example: Debet 500 and Credit 800 give -300, shown as 300 in the negative colour; zero
        // counts as positive but MoneyToStr renders it as "-".
        float delt = _currentMonthReport.Debet - _currentMonthReport.Credit;


        bool delIsPositive = delt >= 0;
        delt = Mathf.Abs(delt);
        var del = MoneyToStr(delt).SetColor(GetColor(delIsPositive));


        caption = "Net profit/loss".Localize(ELCategory.GameLogic).ToUpper();
        AddSimpleHeaderItem(itemGoNet, caption, string.Empty, del);
        AddHorSpace();





    }

    public void Init()
    {
        FillStatisticContentItemList();
    }

    /// <summary>
    /// Any zero amount is replaced by "-" in clrEmpty.
    /// </summary>
    private string MoneyToStr(float money)
    {
        string result = UIHelper.MoneyToString(money, true);
        if (money.IsZero())
        {
            result = "-".SetColor(clrEmpty);
            return result;
        }
        return result;
    }


    /// <summary>
    /// Unlike AddSimpleHeaderItem, the tooltip is the NUToolTip on the row root itself, and it is
    /// left unchanged when no text is given.
    /// </summary>
    private void SetItemContent(Transform tr, string caption, string debet, string credit, string textToolTip = null)
    {
        Text txtCaption = tr.FindChild("txtCaption").GetComponent<Text>();
        txtCaption.text = caption;

        Text txtDebet = tr.FindChild("txtDebet").GetComponent<Text>();
        txtDebet.text = debet;

        Text txtCredit = tr.FindChild("txtCredit").GetComponent<Text>();
        txtCredit.text = credit;

        if (!string.IsNullOrEmpty(textToolTip))
        {
            NUToolTip toolTip = tr.GetComponent<NUToolTip>();
            toolTip.text = textToolTip;
            toolTip.isLocalized = true;
        }
    }
}
