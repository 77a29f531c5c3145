
/// <summary>
/// Bank deposit: the deal takes the preconditioned amount from the player, and closing pays
/// DealFinishPayment back and records the profit as deposit interest. It can be closed only once
/// the deal is completed, after the player confirms in TryToClose.
/// </summary>
public class Deposit : BankOperation
{
	public override bool CanClose => IsDealCompleted;

	public override float PreconditionMinMoney => BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.BankOpMinDepositMoney;

	public Deposit()
	{
		Type = EBankOperationType.Deposit;
	}

	public override void Deal(Bank bank)
	{
		base.Deal(bank);
		Game.player.ChangeMoney(0f - PreconditionMoney, EPayment.BankDeposit, playSFX: false, updatePanels: false);
	}

	public override void TryToClose()
	{
		string labelOrCaption = "Yes".Localize(ELCategory.GameLogic);
		string labelOrCaption2 = "No".Localize(ELCategory.GameLogic);
		string labelOrCaption3 = "Close deposit".Localize(ELCategory.GameLogic);
		string message = "Do you want to close deposit in {bank} and take {money}?".Localize(ELCategory.GameLogic).Replace("{bank}", BankName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight))
			.Replace("{money}", UIHelper.MoneyToString(DealFinishPayment).SetColor(UIHelper.ClrHighlight));
		UIManager.instance.EscapeInfoDialog.Show(labelOrCaption3, null, message, labelOrCaption, labelOrCaption2, null, delegate(bool yes, int value)
		{
			if (yes && value == 1)
			{
				Close();
				UIManager.instance.PersonDialog.OnUpdateBankOperations();
				UIManager.instance.UpdateEventPanel(false);
			}
		});
	}

	public override void Close(bool showMessage = true)
	{
		Game.player.ChangeMoney(DealFinishPayment, EPayment.None, playSFX: false, updatePanels: false);
		Game.economyManager.UpdateStatistic(DealProfit, EPayment.BankDepositPercents);
		int achievementThreshold = 1000;
		BankManager bankManager = Game.economyManager.bankManager;
		// Unlocks the achievement only on the close that carries the total deposit profit across
		// 1000, e.g. 900 so far plus 150 unlocks it, while later closes do not.
		if (bankManager.ProfitByDeposit < achievementThreshold && bankManager.ProfitByDeposit + DealProfit >= achievementThreshold)
		{
			SALManager.UnlockAchievement(EAchievement.ECONOMY_EARN_MONEY_FROM_DEPOSIT);
		}
		// Profit is truncated when added, so 150.7 adds 150.
		bankManager.ProfitByDeposit += (int)DealProfit;
		base.Close(showMessage);
	}
}
