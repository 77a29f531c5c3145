/*
 * Keeps every bank keyed by its BankRef, updates them on Update, totals their open credits and
 * deposits, and converts the set to and from a saveable Data record. Load rebuilds the map from
 * saved BankModifier entries and swaps in the context-derived list for one recognized four-entry
 * layout. It then adds a fresh Bank for each bank in the economy context whose id is not yet
 * present. GetInitData builds the same record straight from that context, so new and loaded games
 * both go through Load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BankManager
{
	/// <summary>
	/// Save record holding one BankModifier per bank plus the accumulated deposit profit.
	/// </summary>
	public class Data
	{
		public List<BankModifier> bankModifierList;

		public int profitByDeposit;
	}

	private readonly Dictionary<BankRef, Bank> _bankMap = new Dictionary<BankRef, Bank>();

	public ICollection<Bank> Banks
	{
		get
		{
			return _bankMap.Values;
		}
	}

	public int ProfitByDeposit { get; set; }

	public void Update()
	{
		foreach (Bank bank in _bankMap.Values)
		{
			bank.UpdateState();
		}
	}

	public Bank GetBank(BankRef id)
	{
		if (_bankMap.ContainsKey(id))
		{
			return _bankMap[id];
		}
		return null;
	}

	public BankRef GetBankId(Bank bank)
	{
		// Linear reverse lookup by reference equality on the Bank object; returns null when the
		// bank is not in the map.
		foreach (KeyValuePair<BankRef, Bank> entry in _bankMap)
		{
			if (entry.Value == bank)
			{
				return entry.Key;
			}
		}
		return null;
	}

	public void GetCurrentMoneyState(ref float totalCredit, ref float totalDeposit)
	{
		// Both totals are reset before summing, so incoming values are ignored; banks without a
		// current credit or deposit add nothing.
		totalCredit = 0f;
		totalDeposit = 0f;
		foreach (Bank bank in _bankMap.Values)
		{
			if (bank.CurrentCredit != null)
			{
				totalCredit += bank.CurrentCredit.DealMoney;
			}
			if (bank.CurrentDeposit != null)
			{
				totalDeposit += bank.CurrentDeposit.DealMoney;
			}
		}
	}

	public List<BankOperation> GetCurrentBankOperationList()
	{
		List<BankOperation> operations = new List<BankOperation>();
		foreach (Bank bank in _bankMap.Values)
		{
			if (bank.CurrentCredit != null)
			{
				operations.Add(bank.CurrentCredit);
			}
			if (bank.CurrentDeposit != null)
			{
				operations.Add(bank.CurrentDeposit);
			}
		}
		return operations;
	}

	public static Data GetInitData()
	{
		Data data = new Data();
		SpecialModifiersEconomyContext context = SpecialModifiersEconomy.Context;
		data.profitByDeposit = 0;
		// With no bank list in the context, bankModifierList stays null, and Load replaces it with
		// an empty list.
		if (context.bankList == null)
		{
			return data;
		}
		data.bankModifierList = new List<BankModifier>();
		foreach (BankOrganizationContext bank in context.bankList)
		{
			// A temporary Bank is built only to produce its modifier under the context's guid; it
			// is not kept.
			Bank bank2 = new Bank(bank.organization);
			data.bankModifierList.Add(bank2.GetModifier(bank.bankId.strGuid));
		}
		return data;
	}

	public Data GetSaveData()
	{
		Data data = new Data();
		data.profitByDeposit = ProfitByDeposit;
		data.bankModifierList = new List<BankModifier>();
		foreach (KeyValuePair<BankRef, Bank> bankRefBank in _bankMap)
		{
			data.bankModifierList.Add(bankRefBank.Value.GetModifier(bankRefBank.Key.Id));
		}
		return data;
	}

	public void Load(Data data)
	{
		// The map is cleared first, so a null data leaves no banks and ProfitByDeposit unchanged.
		_bankMap.Clear();
		if (data == null)
		{
			return;
		}
		ProfitByDeposit = data.profitByDeposit;
		if (data.bankModifierList == null)
		{
			data.bankModifierList = new List<BankModifier>();
		}
		// A saved list of exactly four entries whose first owner id is -2 is discarded and
		// replaced by the context-derived initial list.
		if (data.bankModifierList.Count == 4 && data.bankModifierList[0].owner.id == -2)
		{
			Data initData = GetInitData();
			data.bankModifierList = new List<BankModifier>(initData.bankModifierList ?? Enumerable.Empty<BankModifier>());
		}
		foreach (BankModifier bankModifier in data.bankModifierList)
		{
			Bank bank = new Bank();
			bank.ApplyModirier(bankModifier);
			// Dictionary.Add throws if two saved modifiers carry keys the map treats as equal.
			_bankMap.Add(bankModifier.guidRef, bank);
		}
		SpecialModifiersEconomyContext context = SpecialModifiersEconomy.Context;
		foreach (BankOrganizationContext bank in context.bankList ?? Enumerable.Empty<BankOrganizationContext>())
		{
			BankRef bcRef = new BankRef(bank.bankId.strGuid);
			// Matching is by Id rather than by key equality, so a context bank that is already
			// loaded is not added twice even when its BankRef instance differs.
			BankRef bankRef = _bankMap.Keys.ToList().Find((BankRef bref) => bref.Id == bcRef.Id);
			if (bankRef == null)
			{
				Bank newBank = new Bank(bank.organization);
				_bankMap.Add(bcRef, newBank);
			}
		}
	}
}
