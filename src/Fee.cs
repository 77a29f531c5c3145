/*
 * Represents one debt owed to a named beneficiary, either a bank operation or a contraband fee,
 * with a generated GUID and its creation date. CheckPayment takes as much of the debt as the
 * player can pay while keeping a minimum reserve, reports the outcome in the info panel, and
 * returns whether the debt is cleared.
 */
using UnityEngine;
using System;
using System.Text;

/// <summary>
/// Задолженность перед гос. организациями (банком, тюрьмами и проч.)
/// </summary>
[Serializable]
public class Fee
{
    public string beneficiaryName;
    public float feeMoney;
    public string sguid;
    public bool isReviewed;

    public EType type;
    public DateTime startDate;

    public enum EType
    {
        BankOperation,
        Contraband,
    }

    public Fee(string name, float money, EType feeType)
    {
        beneficiaryName = name;
        feeMoney = money;
        sguid = Guid.NewGuid().ToString();
        type = feeType;
        startDate = Game.timeLine.Date;
    }

    public bool IsFinished
    {
        get { return feeMoney.IsZero(); }
    }

    /// <summary>
    /// Example: with money 500, reserve 200 and debt 400, the player can spare 300, so 300 is paid
    /// and 100 remains, and the call returns false. When money is at or below the reserve, nothing
    /// is paid, updateUI is left untouched, and the call returns false. updateUI is only ever set
    /// to true, so a caller can collect it over many fees.
    /// </summary>
    public bool CheckPayment(ref bool updateUI)
    {
        float minMoney = SpecialModifiersEconomy.Context.BankOpMinRestMoneyForPaymentOverdue;
        float remainMoney = Game.player.Money - minMoney;
        if (remainMoney <= 0f)
        {
            return false;
        }

        updateUI = true;

        float paidMoney = feeMoney > remainMoney ? remainMoney : feeMoney;

        feeMoney -= paidMoney;
        Game.player.ChangeMoney(-paidMoney, EPayment.Fee);

        StringBuilder sb = new StringBuilder();

        if (feeMoney.IsNotZero())
        {
            // In this branch the debt exceeded the spare amount, so remainMoney equals the amount
            // actually paid.
            sb.AppendLine("You have lost {money} due to loan debt to {name}."
                .Localize(ELCategory.GameLogic)
                .Replace("{money}", UIHelper.MoneyToString(remainMoney, true, false).SetColor(UIHelper.clrNegativeDarkBG))
                .Replace("{name}", beneficiaryName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight)));

            sb.AppendLine("You have only {money} for surviving."
                .Localize(ELCategory.GameLogic)
                .Replace("{money}", UIHelper.MoneyToString(minMoney, true, false).SetColor(UIHelper.clrNegativeDarkBG)));

            sb.Append("Your current debt is {debt}"
                .Localize(ELCategory.GameLogic)
                .Replace("{debt}", UIHelper.MoneyToString(feeMoney, true, false).SetColor(UIHelper.clrNegativeDarkBG)));
        }
        else
        {
            sb.Append("You have lost {money} due to {name}. Your debt was repaid."
                .Localize(ELCategory.GameLogic)
                .Replace("{money}", UIHelper.MoneyToString(paidMoney, true, false).SetColor(UIHelper.clrNegativeDarkBG))
                .Replace("{name}", beneficiaryName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight)));
        }

        UIManager.instance.InfoPanel.AddText(sb.ToString());

        return feeMoney.IsZero();
    }
}
