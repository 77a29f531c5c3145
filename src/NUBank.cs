/*
 * Drives the finances dialog. It lists the player's current bank operations with credit and
 * deposit totals and, when the static currentBank is set, shows the bank's header plus one credit
 * offer and one deposit offer edited with sliders. Show(true) calls UpdateInfo, which rebuilds the
 * operation rows from a template, fills the bank section and hands each offer to a
 * BankOperationPanel. The panels write slider values back into the offered BankOperation, ask the
 * bank for the interest rate and show the resulting profit. The deal button opens the operation at
 * the bank and rebuilds the dialog. Hiding clears currentBank, so callers must set it before each
 * Show.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class NUBank : NUDialog<NUBank> {
    #region Member vars

    /// <summary>
    /// Shared by the dialog and both nested panels. Null hides the bank section and makes the deal
    /// and slider recalculations return early.
    /// </summary>
    public static Bank currentBank;

    public Text bankNameCaption;
    public Text txtCurrentSummary;
    public Text txtBankSummary;
    public Text txtCurrentOpEmptyText;
    public Text txtBankEmptyText;
    public GameObject currentOperationRootGO;
    public GameObject currentOperationEmptyText;
    public GameObject currentBankGO;
    public GameObject currentBankEmptyText;
    public GameObject creditRootGO;
    public Text creditEmptyText;
    public GameObject depositRootGO;
    public Text depositEmptyText;
    public Image imgFraction;
    public GameObject currentOperationItemTemplate;
    public GameObject currentOperationItemParentGO;

    public BankOperationPanel panelCredit;
    public BankOperationPanel panelDeposit;

    #endregion

    #region Nested type: BankCurrentOperationItem

    /// <summary>
    /// One row of the current operations list, bound to child Text and Button components found by
    /// fixed paths under the row root.
    /// </summary>
    public class BankCurrentOperationItem : BankOperationItemBase {
        private readonly Text _bankName;
        private readonly Text _type;
        private readonly Text _daysLeft;
        private readonly Text _finishDate;
        private readonly Text _payment;
        private readonly Text _profit;
        private readonly Button _buttonAction;

        public BankCurrentOperationItem(GameObject root) {
            _bankName = root.transform.FindChild("bank/text").GetComponent<Text>();
            _type = root.transform.FindChild("type/text").GetComponent<Text>();
            _daysLeft = root.transform.FindChild("daysLeft/text").GetComponent<Text>();
            _finishDate = root.transform.FindChild("finishDate/text").GetComponent<Text>();
            _payment = root.transform.FindChild("payment/text").GetComponent<Text>();
            _profit = root.transform.FindChild("profit/text").GetComponent<Text>();
            _buttonAction = root.transform.FindChild("action/btnTake").GetComponent<Button>();
        }

        /// <summary>
        /// Days left are shown only while the operation is in progress, truncated to whole days, so
        /// a finish date 10.7 days ahead displays 10. Otherwise the state text is shown.
        /// </summary>
        public void SetContent(BankOperation op) {
            _bankOperation = op;

            _bankName.text = op.BankName;
            _type.text = op.TypeToString;
            _daysLeft.text = op.InProgress
                ? UIHelper.DaysToString((int) (op.FinishDate - Game.timeLine.Date).TotalDays, false)
                : op.StateToString;
            _finishDate.text = UIHelper.DateToString(op.FinishDate);
            _payment.text = UIHelper.MoneyToString(op.DealFinishPayment, true, false, false);

            // Credits are shown negated in the negative color: a PreconditionProfit of 200
            // displays as a signed -200 for a credit and +200 for a deposit.
            float prof = op.PreconditionProfit * (op.IsCredit ? -1 : 1);
            _profit.text = UIHelper.MoneyToStringWithSign(prof);
            _profit.color = op.IsCredit ? UIHelper.clrNegative : UIHelper.clrPositive;

            // The click event is replaced with a fresh one, which drops listeners left by an
            // earlier SetContent on this row. Only operations that CanClose get an interactive
            // button that calls TryToClose.
            _buttonAction.interactable = false;
            _buttonAction.onClick = new Button.ButtonClickedEvent();
            if (op.CanClose) {
                _buttonAction.interactable = true;
                _buttonAction.onClick.AddListener(op.TryToClose);
            }
        }
    }

    #endregion

    #region Nested type: BankOperationItemBase

   /// <summary>
   /// Holds the bound BankOperation for derived rows.
   /// </summary>
   public class BankOperationItemBase {
        protected BankOperation _bankOperation;

       public BankOperationItemBase()
       {
       }
   }

    #endregion

    #region Nested type: BankOperationPanel

    /// <summary>
    /// A plain serializable class, so its sliders and texts are assigned in the NUBank inspector;
    /// it is not a component itself.
    /// </summary>
    [Serializable]
    public class BankOperationPanel {
        private BankOperation _operation;
        public Slider sliderMoney;
        public Slider sliderDuration;
        public Text txtMoney;
        public Text txtDuration;
        public Text txtPercent;
        public Text txtProfit;
        [HideInInspector] public int preconditionDuration;

        public void SetOperation(BankOperation operation) {
            _operation = operation;
        }

        /// <summary>
        /// Each arrow button steps its slider by one unit and recalculates. The Slider clamps its
        /// value to its range, so at a bound the value stays put.
        /// </summary>
        public void OnClickSliderMoneyButtonLeft() {
            sliderMoney.value--;
            UpdateOperation();
        }

        public void OnClickSliderMoneyButtonRight() {
            sliderMoney.value++;
            UpdateOperation();
        }

        public void OnClickSliderDurationButtonLeft() {
            sliderDuration.value--;
            UpdateOperation();
        }

        public void OnClickSliderDurationButtonRight() {
            sliderDuration.value++;
            UpdateOperation();
        }

        /// <summary>
        /// Opens the offered operation at the current bank, then rebuilds the whole dialog so the
        /// new operation appears in the list and the offers are fetched again.
        /// </summary>
        public void OnClickButtonDeal() {
            var bank = currentBank;
            if (bank == null)
                return;
            bank.OpenOperation(_operation);
            UIManager.instance.Bank.UpdateInfo();
        }


        /// <summary>
        /// Replacing onValueChanged with new events drops listeners added by earlier Show calls, so
        /// each slider triggers one recalculation per change. The money slider spans
        /// PreconditionMinMoney to PreconditionMoney and starts at the maximum. Duration spans the
        /// economy context's minimum and maximum days and starts at the operation's whole days.
        /// </summary>
        public void Show(BankOperation operation) {
            _operation = operation;

            sliderMoney.onValueChanged = new Slider.SliderEvent();
            sliderMoney.onValueChanged.AddListener(OnChangeSlider);

            float minMoney = operation.PreconditionMinMoney;
            float maxMoney = operation.PreconditionMoney;
            float currentMoney = operation.PreconditionMoney;
            int currentDurationInDays = (int) operation.Duration.TotalDays;

            sliderMoney.minValue = minMoney;
            sliderMoney.maxValue = maxMoney;
            sliderMoney.value = currentMoney;

            sliderDuration.onValueChanged = new Slider.SliderEvent();
            sliderDuration.onValueChanged.AddListener(OnChangeSlider);

            sliderDuration.minValue = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMinDurationDays;
            sliderDuration.maxValue = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMaxDurationDays;
            sliderDuration.value = currentDurationInDays;

            // Setting a slider value raises the event only when the value changes. This explicit
            // call makes sure the texts and rate match both sliders even when nothing changed.
            UpdateOperation();
        }

        /// <summary>
        /// Both sliders share this handler. The argument is ignored because UpdateOperation reads
        /// both sliders directly.
        /// </summary>
        private void OnChangeSlider(float arg0) {
            UpdateOperation();
        }

        /// <summary>
        /// Writes the slider money and duration into the operation before asking the bank for a
        /// rate based on type and duration. The rate is then stored back in the operation, and
        /// PreconditionProfit is read only after all three are set.
        /// </summary>
        private void UpdateOperation() {
          var bank = currentBank;
          if (bank == null) {
            return;
          }

          if (_operation == null) {
            return;
          }

          _operation.SetPreconditionMoney(sliderMoney.value);
          _operation.SetDuration(TimeSpan.FromDays(sliderDuration.value));

          float percent = bank.GetPercent(_operation.Type, _operation.Duration);
          _operation.SetInterestRate(percent);
          txtMoney.text = UIHelper.MoneyToString(sliderMoney.value, true, false, false);
          txtDuration.text = UIHelper.DaysToString((int) _operation.Duration.TotalDays, true);
          txtPercent.text = UIHelper.BankPercentToString(percent);

          // Uses the same sign rule as the list rows, with colors for a dark background.
          float profit = _operation.PreconditionProfit * (_operation.IsCredit ? -1 : 1);
          var profitText = UIHelper.MoneyToStringWithSign(profit);
          txtProfit.text = _operation.IsCredit
              ? profitText.SetColor(UIHelper.clrNegativeDarkBG)
              : profitText.SetColor(UIHelper.clrPositiveDarkBG);
        }
   }

    #endregion

    #region Member funcs

    protected override DialogCustomize Customize() {
        return new DialogCustomize("Finances".Localize());
    }

    /// <summary>
    /// Hiding clears the static bank, so a later Show without setting it again shows the no-bank
    /// state.
    /// </summary>
    public override void Show(bool show = true) {
        base.Show(show);
        if (show) {
            UpdateInfo();
        } else {
            currentBank = null;
        }
    }

    /// <summary>
    /// The current operations list is rebuilt whether or not a bank is set. The bank header,
    /// attitude and offers are filled only when currentBank is not null.
    /// </summary>
    public void UpdateInfo() {
        FillCurrentOperationPanel();

        txtBankEmptyText.text = "For banking operations, visit bank in the nearest town".Localize();
        txtCurrentOpEmptyText.text = "No current operations".Localize();

        var bank = currentBank;
        if (bank != null) {
            // The caption goes through a localized template in the Name category, then the bank's
            // own name replaces the token.
            string s = "{bankName}".Localize(ELCategory.Name);
            bankNameCaption.text = s.Replace("{bankName}", bank.Name);
        } else {
            // The early return skips the faction info and both offer panels.
            currentBankGO.SetActive(false);
            currentBankEmptyText.SetActive(true);
            return;
        }

        var fraction = bank.Owner.Org;
        imgFraction.sprite = fraction.Icon;

        float attitude = fraction.Attitude(0);
        string s2 = "Attitude: {attitude}, Credit history: {creditHistory}".Localize();
        s2 = s2.Replace("{attitude}", UIHelper.AttitudeToText(attitude));
        
        txtBankSummary.text = s2;

        currentBankGO.SetActive(true);
        currentBankEmptyText.SetActive(false);

        FillCreditPanel(bank);
        FillDepositPanel(bank);
    }

    private void FillCurrentOperationPanel() {
        float creditMoney = 0;
        float depositMoney = 0;

        // An empty list shows the empty-state text and a summary of zero credit and zero deposit.
        var opList = Game.economyManager.bankManager.GetCurrentBankOperationList();
        if (opList.Count == 0) {
            currentOperationRootGO.SetActive(false);
            currentOperationEmptyText.SetActive(true);
            FillSummaryInfo(creditMoney, depositMoney);
            return;
        }
        currentOperationRootGO.SetActive(true);
        currentOperationEmptyText.SetActive(false);

        // Clear
        Transform trans = currentOperationItemParentGO.transform;
        // Object.Destroy is deferred to the end of the frame, so the child count captured once
        // stays valid and GetChild(i) reaches every old row.
        for (int i = 0, cnt = trans.childCount; i < cnt; i++) {
            Destroy(trans.GetChild(i).gameObject);
        }
        // Each row is a clone of the template, named by its index, with scale reset to one and
        // activated before binding.
        for (int i = 0, cnt = opList.Count; i < cnt; i++) {
            var op = opList[i];
            var curOperationGO = Instantiate(currentOperationItemTemplate);
            curOperationGO.name = i.ToString();
            curOperationGO.transform.parent = currentOperationItemParentGO.transform;
            curOperationGO.transform.localScale = MathHelper.Vec3One;
            curOperationGO.SetActive(true);

            var curOperation = new BankCurrentOperationItem(curOperationGO);
            curOperation.SetContent(op);

            // Totals add DealFinishPayment by kind: credits paying 1000 and 500 plus a deposit
            // paying 300 give a credit total of 1500 and a deposit total of 300.
            if (op.IsCredit) {
                creditMoney += op.DealFinishPayment;
            } else {
                depositMoney += op.DealFinishPayment;
            }
        }
        FillSummaryInfo(creditMoney, depositMoney);
    }

    /// <summary>
    /// The credit total is colored negative and the deposit total positive within one localized
    /// summary line.
    /// </summary>
    private void FillSummaryInfo(float creditMoney, float depositMoney) {
        string s = "Summary: Credit {sumCreditMoney}, Deposit {sumDepositMoney}".Localize();
        s = s.Replace("{sumCreditMoney}", UIHelper.MoneyToString(creditMoney, true, false, false).SetColor(UIHelper.clrNegative));
        s = s.Replace("{sumDepositMoney}", UIHelper.MoneyToString(depositMoney, true, false, false).SetColor(UIHelper.clrPositive));
        txtCurrentSummary.text = s;
    }

    /// <summary>
    /// Either the credit offer panel or its empty text is shown, never both.
    /// </summary>
    private void FillCreditPanel(Bank bank) {
        BankOperation op = bank.GetCreditOffer();
        // A null offer is shown as the one-credit-per-bank limit.
        if (op == null) {
            creditEmptyText.text = "You can only have one credit at this bank".Localize();
            creditEmptyText.gameObject.SetActive(true);
            creditRootGO.SetActive(false);
            return;
        }
        creditEmptyText.gameObject.SetActive(false);
        creditRootGO.SetActive(true);
        panelCredit.Show(op);
    }

    /// <summary>
    /// A deposit offer is shown only if one exists and the player's money reaches the minimum
    /// deposit from the economy context. With a minimum of 1000 and 800 money, the highlighted
    /// minimum is shown instead of the panel.
    /// </summary>
    private void FillDepositPanel(Bank bank) {
        BankOperation op = bank.GetDepositOffer();
        if (op == null)
        {
            depositEmptyText.text = "You can only have one deposit account at this bank".Localize();
            depositEmptyText.gameObject.SetActive(true);
            depositRootGO.SetActive(false);
            return;
        }
        float minGold = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMinDepositMoney;
        if (Game.player.Money < minGold) {
            string s = "The minimum deposit is {minDepositMoney}".Localize();
            string s2 = UIHelper.MoneyToString(minGold, true, false, false).SetColor(UIHelper.ClrHighlight);
            depositEmptyText.text = s.Replace("{minDepositMoney}", s2);
            depositEmptyText.gameObject.SetActive(true);
            depositRootGO.SetActive(false);
            return;
        }
        depositEmptyText.gameObject.SetActive(false);
        depositRootGO.SetActive(true);
        panelDeposit.Show(op);
    }

    // button-handlers
    public void OnClickButtonDealCredit() {
        // The nested panels are not components, so inspector-wired buttons call these dialog
        // methods, and each one forwards to panelCredit or panelDeposit.
        panelCredit.OnClickButtonDeal();
    }

    public void OnClickButtonDealDeposit() {
        panelDeposit.OnClickButtonDeal();
    }

    public void OnClickCreditSliderMoneyButtonLeft() {
        panelCredit.OnClickSliderMoneyButtonLeft();
    }
    public void OnClickCreditSliderMoneyButtonRight() {
        panelCredit.OnClickSliderMoneyButtonRight();
    }
    public void OnClickCreditSliderDurationButtonLeft() {
        panelCredit.OnClickSliderDurationButtonLeft();
    }
    public void OnClickCreditSliderDurationButtonRight() {
        panelCredit.OnClickSliderDurationButtonRight();
    }

    public void OnClickDepositSliderMoneyButtonLeft() {
        panelDeposit.OnClickSliderMoneyButtonLeft();
    }
    public void OnClickDepositSliderMoneyButtonRight() {
        panelDeposit.OnClickSliderMoneyButtonRight();
    }
    public void OnClickDepositSliderDurationButtonLeft() {
        panelDeposit.OnClickSliderDurationButtonLeft();
    }
    public void OnClickDepositSliderDurationButtonRight() {
        panelDeposit.OnClickSliderDurationButtonRight();
    }

    #endregion
}
