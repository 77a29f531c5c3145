/*
 * Lets the player choose the amount and duration of one credit or deposit offer, then opens it
 * with a bank. SetOperation loads the limits and starting values into two sliders. Every slider
 * change or arrow click runs UpdateOperation. That writes the values back into the operation, asks
 * the bank for the rate, and refreshes the texts and the deal button. The money slider counts in
 * steps of AmountModule, so its value is multiplied back whenever it is written.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUBankPanel : NUBaseComponent
{
    public Slider sliderMoney;
    public Slider sliderDuration;

    public Text captionText;

    public Text txtMoney;
    public Text txtDuration;
    public Text txtPercent;
    public Text txtProfit;

    public Button button;
    public Text buttonText;

    [HideInInspector]
    public int preconditionDuration;

    private Bank _bank;
    private BankOperation _operation;
    /// <summary>
    /// Money slider step size: a slider value of 5 means 500 money.
    /// </summary>
    private const int AmountModule  = 100;

    public void Awake()
    {
        // Replacing the events drops listeners set in the Inspector, so only OnChangeSlider reacts
        // to slider changes.
        sliderMoney.onValueChanged = new Slider.SliderEvent();
        sliderMoney.onValueChanged.AddListener( OnChangeSlider );
        sliderDuration.onValueChanged = new Slider.SliderEvent();
        sliderDuration.onValueChanged.AddListener( OnChangeSlider );
    }

    public void SetOperation( Bank bank, BankOperation operation )
    {
        _bank       = bank;
        _operation  = operation;

        // Limits are converted to slider steps with truncating division. For example, a minimum of
        // 250 and a PreconditionMoney of 1000 give steps 2 to 10, and the slider starts at the
        // maximum.
        int min           = (int)operation.PreconditionMinMoney;
        int max           = (int)operation.PreconditionMoney;
        int valueMoney    = (int)operation.PreconditionMoney;
        int valueDuration = (int)operation.Duration.TotalDays;
        min               = min / AmountModule;
        max               = max / AmountModule;
        valueMoney        = valueMoney / AmountModule;
        if( min == 0 ) min = 1;
        // This is decided before the clamp below. If PreconditionMoney is 50, max is 0 and min
        // becomes 1, so both drop to 0 and the slider is locked.
        sliderMoney.interactable = max > min;
        if( max < min )
        {
            min           = max;
            valueMoney    = max;
        }
        sliderMoney.minValue    = min;
        sliderMoney.maxValue    = max;
        sliderMoney.value       = valueMoney;
 
        // The duration range in days comes from the economy modifier context, not from the
        // operation.
        sliderDuration.minValue = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMinDurationDays;
        sliderDuration.maxValue = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMaxDurationDays;
        sliderDuration.value    = valueDuration;

        captionText.text         = ( operation.Type == EBankOperationType.Credit ) ? "CREDIT".Localize( ELCategory.UGUI ) : "DEPOSIT".Localize( ELCategory.UGUI ); 
        buttonText.text         = ( operation.Type == EBankOperationType.Credit ) ? "Loan".Localize( ELCategory.UGUI ) : "Deposit".Localize( ELCategory.UGUI ); 
        // The last call guarantees the operation, rate and texts match both sliders once
        // everything is set.
        UpdateOperation();
    }

    #region OnClick
    public void OnClickSliderMoneyButtonLeft()
    {
        // Each click moves one step, which is AmountModule money; the slider clamps at its limits.
        sliderMoney.value--;
        UpdateOperation();
    }

    public void OnClickSliderMoneyButtonRight()
    {
        sliderMoney.value++;
        UpdateOperation();
    }

    public void OnClickSliderDurationButtonLeft()
    {
        sliderDuration.value--;
        UpdateOperation();
    }

    public void OnClickSliderDurationButtonRight()
    {
        sliderDuration.value++;
        UpdateOperation();
    }

    public void OnClickButtonDeal()
    {
        // The operation is opened first, then the bank list and the person dialog are told to
        // refresh.
        _bank.OpenOperation( _operation );
        UIManager.instance.Bank.UpdateInfo();
        UIManager.instance.PersonDialog.OnBankPanelDone();
    }

    #endregion

    #region Private methods
    private void OnChangeSlider( float arg0 )
    {
        UpdateOperation();
    }

    private void UpdateOperation()
    {
        // Slider events can fire before SetOperation has run, when there is nothing to update yet.
        if( _bank == null || _operation == null ) return;
        // set operation
        _operation.SetPreconditionMoney(sliderMoney.value * AmountModule);
        // Money and duration are stored before the rate lookup, because GetPercent takes the new
        // Duration.
        _operation.SetDuration( System.TimeSpan.FromDays( sliderDuration.value ) );
        
        float percent = _bank.GetPercent( _operation.Type, _operation.Duration );
        _operation.SetInterestRate( percent );

        // update data panel
        txtMoney.text = UIHelper.MoneyToString(sliderMoney.value * AmountModule, true, false, false);
        txtDuration.text = UIHelper.DaysToString((int)_operation.Duration.TotalDays, true);
        txtPercent.text = UIHelper.BankPercentPerMonthToString(percent * MathHelper.CnvMonthToYear, true);
        // Sign handling matches the operation rows: credits show the profit as a negative amount.
        float profit = _operation.PreconditionProfit * ( _operation.IsCredit ? -1 : 1 );

        string profitNumber = UIHelper.MoneyToStringWithSign(profit, true);

        txtProfit.text = _operation.IsCredit
            ? profitNumber.SetColor(UIHelper.clrNegativeDarkBG)
            : profitNumber.SetColor(UIHelper.clrPositiveDarkBG);

        // && binds tighter than ||, so credits are always allowed. Deposits need the player to
        // hold the amount, and the amount must be at least AmountModule: 99 is refused, 100 is
        // allowed.
        button.interactable = _operation.IsCredit || (Game.player.Money >= _operation.PreconditionMoney) && _operation.PreconditionMoney > AmountModule-1;
    }
    #endregion
}
