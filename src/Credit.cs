
/// <summary>
/// Bank credit: the deal pays the preconditioned amount to the player, and closing charges
/// DealFinishPayment back, records the profit as a negative credit-interest statistic and, if the
/// credit was still in progress, changes the bank owner's attitude by AttitudeReward. It can be
/// closed only when the player holds at least that payment, and TryToClose asks for confirmation
/// first.
/// </summary>
public class Credit : BankOperation
{
	public override bool CanClose => Game.player.Money >= DealFinishPayment;

	public override float PreconditionMinMoney => BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMinCreditMoney;

	public Credit()
	{
		Type = EBankOperationType.Credit;
	}

	public override void Deal(Bank bank)
	{
		base.Deal(bank);
		Game.player.ChangeMoney(PreconditionMoney, EPayment.BankCredit, playSFX: false, updatePanels: false);
	}

	public override void TryToClose()
	{
		string labelOrCaption = "Yes".Localize(ELCategory.GameLogic);
		string labelOrCaption2 = "No".Localize(ELCategory.GameLogic);
		string labelOrCaption3 = "Close credit".Localize(ELCategory.GameLogic);
		string message = "Do you want to pay {money} for the {bank} and close credit?".Localize(ELCategory.GameLogic).Replace("{bank}", BankName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight))
			.Replace("{money}", UIHelper.MoneyToString(DealFinishPayment).SetColor(UIHelper.ClrHighlight));
		UIManager.instance.EscapeInfoDialog.Show(labelOrCaption3, null, message, labelOrCaption, labelOrCaption2, null, delegate(bool yes, int value)
		{
			if (yes && value == 1)
			{
				Close();
				UIManager.instance.Bank.UpdateInfo();
				UIManager.instance.PersonDialog.OnUpdateBankOperations();
				UIManager.instance.UpdateEventPanel(false);
			}
		});
	}

	public override float AttitudeReward
	{
		get
		{
			SpecialModifiersEconomyContext specialModifiersEconomyContext = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context;
			// An overdue credit gives a fixed attitude penalty; otherwise the reward grows with
			// profit, e.g. a rate of 0.001 and a profit of 200 give 0.2.
			return IsOverdue ? specialModifiersEconomyContext.BankOpCreditAttitudeMinus : (specialModifiersEconomyContext.BankOpProfitToAttitude * DealProfit);
		}
	}

	public override void Close(bool showMessage = true)
	{
		// Read before SetState closes the operation, so the attitude change below depends on the
		// state from before closing.
		bool inProgress = InProgress;
		SetState(EState.Closed);
		Game.player.ChangeMoney(0f - DealFinishPayment, EPayment.None, playSFX: false, updatePanels: false);
		Game.economyManager.UpdateStatistic(0f - DealProfit, EPayment.BankCreditPercents);
		base.Close(showMessage);
		if (inProgress)
		{
			Bank bank = Game.economyManager.bankManager.GetBank(BankId);
			bank.Owner.ChangeAttitude(AttitudeReward);
		}
	}
}
