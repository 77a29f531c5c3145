/*
 * Serializable snapshot of every BankOperation field, written by GetModifier and read back by
 * ApplyModifier; dealProfit holds the unrounded profit.
 */
using System;

[Serializable]
public class BankOperationModifier
{
	public bool isReviewed;

	public float preconditionMoney;

	public float interestRate;

	public float dealMoney;

	public float dealProfit;

	public float dealFinishPayment;

	public TimeSpan duration;

	public DateTime startDate;

	public DateTime finishDate;

	public BankRef bankId;

	public BankOperation.EState state;

	public EBankOperationType type;
}
