/*
 * Base for a bank credit or deposit: it holds the offered terms, fixes the deal amounts when Deal
 * is called, and moves through EState as game time passes. Before the deal, PreconditionProfit is
 * simple interest on PreconditionMoney over WorkTime in years. Deal copies that into DealMoney and
 * _dealProfit, stamps start and finish dates, and enters InProgress. Update turns a completed
 * InProgress credit into Overdue and a deposit into Finished. SetState posts messages, changes the
 * bank owner's attitude, and for Overdue adds a fee and closes the operation through its bank.
 * GetModifier and ApplyModifier round-trip every field through BankOperationModifier.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public abstract class BankOperation
{
	public enum EState
	{
		Precondition = 0,
		InProgress = 1,
		Overdue = 2,
		Finished = 3,
		Closed = 4
	}

	/// <summary>
	/// Unrounded profit fixed at Deal; it is saved raw and exposed rounded up through DealProfit.
	/// </summary>
	protected float _dealProfit;

	public EState State { get; private set; }

	public BankRef BankId { get; private set; }

	public float DealFinishPayment { get; private set; }

	public float PreconditionMoney { get; private set; }

	public bool IsReviewed { get; set; }

	public float DealMoney { get; private set; }

	public float DealProfit
	{
		get
		{
			// Rounds up to a whole unit, so 12.1 becomes 13.
			return Mathf.Ceil(_dealProfit);
		}
	}

	public float PreconditionProfit
	{
		get
		{
			// Simple interest: 1000 at rate 0.1 over a WorkTime of 0.5 years gives 50.
			return PreconditionMoney * InterestRate * WorkTime;
		}
	}

	public float PreconditionDealPayment
	{
		get
		{
			return PreconditionMoney + PreconditionProfit;
		}
	}

	public float InterestRate { get; private set; }

	public string BankName
	{
		get
		{
			// Resolved through the global bank manager on each call; returns Unknown when BankId
			// is not registered.
			Bank bank = Game.economyManager.bankManager.GetBank(BankId);
			if (bank != null)
			{
				return bank.Name;
			}
			return "Unknown";
		}
	}

	public DateTime StartDate { get; private set; }

	public DateTime FinishDate { get; private set; }

	public TimeSpan Duration { get; private set; }

	public EBankOperationType Type { get; protected set; }

	public virtual bool CanClose
	{
		get
		{
			return true;
		}
	}

	public bool IsDealCompleted
	{
		get
		{
			// Strictly after FinishDate, so the operation still counts as running at the finish
			// instant itself.
			return Game.timeLine.Date > FinishDate;
		}
	}

	public float WorkTime
	{
		get
		{
			// Duration converted to years; with 365 days per year, 73 days gives 0.2.
			return (float)Duration.TotalDays / MathHelper.CnvYearToDays;
		}
	}

	public bool IsCredit
	{
		get
		{
			return Type == EBankOperationType.Credit;
		}
	}

	public bool IsDeposit
	{
		get
		{
			return Type == EBankOperationType.Deposit;
		}
	}

	public bool InProgress
	{
		get
		{
			return State == EState.InProgress;
		}
	}

	public bool IsOverdue
	{
		get
		{
			return State == EState.Overdue;
		}
	}

	public static bool CanPlayerPayOverdue
	{
		get
		{
			// Strictly greater than the context's minimum rest amount, so holding exactly that
			// amount is not enough.
			return Game.player.Money > SpecialModifiersEconomy.Context.BankOpMinRestMoneyForPaymentOverdue;
		}
	}

	public virtual float PreconditionMinMoney
	{
		get
		{
			return 0f;
		}
	}

	/// <summary>
	/// Copies _dealProfit rather than the rounded DealProfit, so loading restores the exact value.
	/// </summary>
	public BankOperationModifier GetModifier()
	{
		return new BankOperationModifier
		{
			isReviewed = IsReviewed,
			preconditionMoney = PreconditionMoney,
			interestRate = InterestRate,
			dealMoney = DealMoney,
			dealFinishPayment = DealFinishPayment,
			duration = Duration,
			startDate = StartDate,
			finishDate = FinishDate,
			bankId = BankId,
			type = Type,
			state = State,
			dealProfit = _dealProfit
		};
	}

	public void ApplyModifier(BankOperationModifier modifier)
	{
		IsReviewed = modifier.isReviewed;
		PreconditionMoney = modifier.preconditionMoney;
		InterestRate = modifier.interestRate;
		DealMoney = modifier.dealMoney;
		DealFinishPayment = modifier.dealFinishPayment;
		Duration = modifier.duration;
		StartDate = modifier.startDate;
		FinishDate = modifier.finishDate;
		BankId = modifier.bankId;
		Type = modifier.type;
		// State is assigned directly instead of through SetState, so loading raises no messages,
		// attitude change or fee.
		State = modifier.state;
		_dealProfit = modifier.dealProfit;
	}

	public void Update()
	{
		// Only InProgress operations advance; every other state is left unchanged here.
		switch (State)
		{
		case EState.InProgress:
			if (IsDealCompleted)
			{
				// A credit that runs past its finish becomes Overdue, while a deposit becomes
				// Finished.
				SetState(Type == EBankOperationType.Credit ? EState.Overdue : EState.Finished);
				Game.timeLine.RaiseEventFlags(ETimeEventFlags.QuestChanged);
			}
			break;
		}
	}

	protected void SetState(EState state)
	{
		// The state is stored before the side effects, so Close and the messages below already see
		// the new state.
		State = state;
		Bank bank = Game.economyManager.bankManager.GetBank(BankId);
		StringBuilder stringBuilder = new StringBuilder();
		switch (State)
		{
		case EState.Overdue:
		{
			float bankOpMinRestMoneyForPaymentOverdue = SpecialModifiersEconomy.Context.BankOpMinRestMoneyForPaymentOverdue;
			stringBuilder.Append("Your credit in {bankName} has expired.".Localize(ELCategory.GameLogic));
			stringBuilder.Replace("{bankName}", BankName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
			UIManager.instance.InfoPanel.AddText(stringBuilder.ToString(), true);
			stringBuilder.Append("All your money over {minMoney} will be deducted in bank favor, until whole sum will be returned.".Localize(ELCategory.GameLogic));
			stringBuilder.Replace("{minMoney}", UIHelper.MoneyToString(bankOpMinRestMoneyForPaymentOverdue, true, false, false).SetColor(UIHelper.ClrHighlight));
			UIManager.instance.InfoPanel.AddText(stringBuilder.ToString(), true);
			bank.Owner.ChangeAttitude(AttitudeReward, 0, true);
			// Registers the borrowed DealMoney as a fee, then closes without the close message.
			Game.economyManager.feeManager.Add(new Fee(BankName, DealMoney, Fee.EType.BankOperation));
			Close(false);
			break;
		}
		case EState.Finished:
			if (IsDeposit)
			{
				stringBuilder.Append("Your {operationType} in {bankName} is finished.".Localize(ELCategory.GameLogic));
				stringBuilder.Replace("{operationType}", TypeToString);
				stringBuilder.Replace("{bankName}", BankName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
				UIManager.instance.InfoPanel.AddText(stringBuilder.ToString(), true);
			}
			// Reached for any operation type; the message above is shown only for deposits.
			bank.Owner.ChangeAttitude(AttitudeReward, 0, true);
			break;
		}
	}

	public string TypeToString
	{
		get
		{
			switch (Type)
			{
			case EBankOperationType.Credit:
				return "Credit".Localize(ELCategory.GameLogic);
			case EBankOperationType.Deposit:
				return "Deposit".Localize(ELCategory.GameLogic);
			default:
				return string.Empty;
			}
		}
	}

	public string StateToString
	{
		get
		{
			switch (State)
			{
			case EState.Precondition:
				// Precondition shows a placeholder dash; Closed falls to the default and shows
				// nothing.
				return "---";
			case EState.InProgress:
				return "In progress".Localize(ELCategory.GameLogic);
			case EState.Overdue:
				return "Overdue".Localize(ELCategory.GameLogic);
			case EState.Finished:
				return "Finished".Localize(ELCategory.GameLogic);
			default:
				return string.Empty;
			}
		}
	}

	public void SetPreconditionMoney(float money)
	{
		PreconditionMoney = money;
	}

	public void SetInterestRate(float interestRate)
	{
		InterestRate = interestRate;
	}

	public void SetDuration(TimeSpan duration)
	{
		Duration = duration;
	}

	public virtual float AttitudeReward
	{
		get
		{
			// Scales the rounded-up profit by the context's attitude factor.
			return SpecialModifiersEconomy.Context.BankOpProfitToAttitude * DealProfit;
		}
	}

	public virtual void TryToClose()
	{
	}

	public virtual void Deal(Bank bank)
	{
		// Binds the operation to the bank and fixes its terms from the current precondition
		// values; later calls to the precondition setters no longer change DealMoney or the
		// profit.
		BankId = bank.Id;
		// The start is truncated to the start of the day, so FinishDate falls exactly Duration
		// after that point.
		StartDate = Game.timeLine.Date.Set0h0m0s0ms();
		FinishDate = StartDate + Duration;
		DealMoney = PreconditionMoney;
		_dealProfit = PreconditionProfit;
		// Uses the rounded-up profit, so 1000 with a profit of 50.2 pays back 1051.
		DealFinishPayment = DealMoney + DealProfit;
		// Entering InProgress posts nothing and changes no attitude, because SetState only acts on
		// Overdue and Finished.
		SetState(EState.InProgress);
		string text = "You took a {operationType} of {money} for {days} in {bank}".Localize(ELCategory.GameLogic);
		text = text.Replace("{operationType}", TypeToString);
		text = text.Replace("{money}", UIHelper.MoneyToString(PreconditionMoney, true, false, false).SetColor(UIHelper.ClrHighlight));
		text = text.Replace("{days}", UIHelper.DaysToString((int)Duration.TotalDays, true, default(Color)));
		text = text.Replace("{bank}", BankName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
		UIManager.instance.InfoPanel.AddText(text, false);
	}

	/// <summary>
	/// Optionally posts the final payment amount, then removes the operation from its bank and
	/// refreshes the bank panel; a bank must be registered under BankId.
	/// </summary>
	public virtual void Close(bool showMessage = true)
	{
		if (showMessage)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("You have closed {operationType} of {money} in {bank}".Localize(ELCategory.GameLogic));
			stringBuilder.Replace("{operationType}", TypeToString);
			stringBuilder.Replace("{money}", UIHelper.MoneyToString(DealFinishPayment, true, false, false).SetColor(UIHelper.ClrHighlight));
			stringBuilder.Replace("{bank}", BankName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
			UIManager.instance.InfoPanel.AddText(stringBuilder.ToString(), true);
		}
		Bank bank = Game.economyManager.bankManager.GetBank(BankId);
		bank.CloseOperation(this);
		UIManager.instance.Bank.UpdateInfo();
	}

	public BankOperation GetClone()
	{
		// Shallow copy: reference fields such as BankId are shared with the original.
		return (BankOperation)MemberwiseClone();
	}
}
