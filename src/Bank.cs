/*
 * Models one bank owned by an organization, holding at most one credit and one deposit at a time.
 * The owner's trust attitude decides whether credits or deposits are offered, and it sets a
 * discount that lowers credit rates and raises deposit rates and the credit limit. GetCreditOffer
 * and GetDepositOffer build fresh offers; OpenOperation stores a clone of the chosen one,
 * UpdateState advances open operations, and CheckOperations drops those whose money has reached
 * zero. GetModifier and ApplyModirier carry the state through saving.
 */
using System.Linq;

using UnityEngine;

using Zallelia.Dbtool;


public class Bank
{
	public Bank()
	{
	}


	public Bank( OrganizationRef bankOwner )
	{
		Owner = new OrganizationRef( bankOwner );
	}


	public OrganizationRef Owner { get; private set; }


	public string Name
	{
		get
		{
			// Outside play mode, the owner is resolved against the prefab organizations instead,
			// falling back to "Unknown" when the id matches none.
			if ( Application.isPlaying )
			{
				return Owner.Name;
			}

			var organizations = OrganizationManager.PrefabOrganizations();
			foreach ( var org in organizations )
			{
				if ( org.id == Owner.id )
				{
					return org.name;
				}
			}
			return "Unknown";
		}
	}

	public BankOperation CurrentCredit { get; private set; }
	public BankOperation CurrentDeposit { get; private set; }
	public BankRef Id { get { return Game.economyManager.bankManager.GetBankId( this ); } }


	public BankModifier GetModifier( string guid )
	{
		var modifier = new BankModifier()
		{
			guidRef = new BankRef( guid ),
			name = Name,
			owner = new OrganizationRef( Owner),
		};

		if ( CurrentCredit != null )
		{
			modifier.creditModifier = CurrentCredit.GetModifier();
		}
		if ( CurrentDeposit != null )
		{
			modifier.depositModirier = CurrentDeposit.GetModifier();
		}

		return modifier;
	}


	public void ApplyModirier(BankModifier modifier)
	{
		this.Owner = new OrganizationRef( modifier.owner );

		// Only operations present in the modifier are restored; a missing slot keeps whatever the
		// bank already held.
		if (modifier.creditModifier != null)
		{
			CurrentCredit = new Credit();
			CurrentCredit.ApplyModifier(modifier.creditModifier);
		}

		if (modifier.depositModirier != null)
		{
			CurrentDeposit = new Deposit();
			CurrentDeposit.ApplyModifier(modifier.depositModirier);
		}
	}


	public void CheckOperations()
	{
		if ( CurrentCredit != null && CurrentCredit.DealMoney.IsZero() )
		{
			CurrentCredit = null;
		}

		if ( CurrentDeposit != null && CurrentDeposit.DealMoney.IsZero() )
		{
			CurrentDeposit = null;
		}
	}


	public void UpdateState()
	{
		if ( CurrentCredit != null )
		{
			CurrentCredit.Update();
		}

		if ( CurrentDeposit != null )
		{
			CurrentDeposit.Update();
		}
	}


	#region BankOperation

	public bool CanGiveCredit
	{
		get
		{
			return OrganizationManager.options.bankLoan.Contains(Owner.Attitude(EConnectionType.Trust));
		}
	}


	public bool CanPutDeposit
	{
		get
		{
			return OrganizationManager.options.bankDeposit.Contains(Owner.Attitude(EConnectionType.Trust));
		}
	}


    public float Discount
    {
        get
        {
            var cfgContext = SpecialModifiersEconomy.Context;

            float maxDiscount = cfgContext.BankOpDiscountMax;
            float minDiscount = cfgContext.BankOpDiscountMin;

            float discount = 0.0f;
            float trust = Owner.Attitude(EConnectionType.Trust);

            // Trust maps to five steps: below -0.75 gives the minimum, below -0.25 half of it,
            // above 0.75 the maximum, above 0.25 half of it, and anything between gives zero
            // before the clamp. For example, trust 0.5 gives BankOpDiscountMax / 2.
            if (trust < -0.75f)
            {
                discount = minDiscount;
            }
            else if (trust < -0.25f)
            {
                discount = minDiscount / 2.0f;
            }
            else if (trust > 0.75f)
            {
                discount = maxDiscount;
            }
            else if (trust > 0.25f)
            {
                discount = maxDiscount / 2.0f;
            }

            return Mathf.Clamp(discount, cfgContext.BankOpDiscountMin, cfgContext.BankOpDiscountMax);
        }
    }


	public void OpenOperation( BankOperation op )
	{
		// The bank keeps a clone, so CloseOperation must be given that stored instance, not the
		// offer passed in here. Any type other than Credit goes to the deposit slot.
		var copyOp = op.GetClone();
		if ( copyOp.Type == EBankOperationType.Credit )
		{
			CurrentCredit = copyOp;
		}
		else
		{
			CurrentDeposit = copyOp;
		}

		copyOp.Deal( this );
	}


	public void CloseOperation( BankOperation op )
	{
		// Matches by reference, so an operation the bank does not hold changes nothing.
		if ( CurrentCredit == op )
		{
			CurrentCredit = null;
		}
		if ( CurrentDeposit == op )
		{
			CurrentDeposit = null;
		}
	}


	public float GetPercent( EBankOperationType type, System.TimeSpan duration )
	{
		float result;

        var cfgContext = SpecialModifiersEconomy.Context;

        int aMin = cfgContext.BankOpMinDurationDays;
        int aMax = cfgContext.BankOpMaxDurationDays;

        // Credit takes its base rate from the min-duration setting and its end rate from the
        // max-duration setting, so longer credits move toward the max-duration rate.
        float aCreditMin = cfgContext.BankOpPercentCreditMinDuration;
        float aCreditMax = cfgContext.BankOpPercentCreditMaxDuration;

        float aDepositMin = cfgContext.BankOpPercentDepositMinDuration;
        float aDepositMax = cfgContext.BankOpPercentDepositMaxDuration;

		// This is the fraction of the way from the minimum to the maximum duration. With limits of
		// 10 and 30 days, 20 days gives 0.5, and a credit rate range of 0.1 to 0.2 then gives 0.15
		// before the discount. Durations outside the limits extrapolate past both rates.
		float aPercentOfDuration = (float)(duration.TotalDays - aMin) / (aMax - aMin);

		if (type == EBankOperationType.Credit)
		{
			result = aCreditMin;
			result += (aCreditMax - aCreditMin) * aPercentOfDuration;
			result *= (1.0f - Discount);
		}
		else
		{
			result = aDepositMin;
			result += (aDepositMax - aDepositMin) * aPercentOfDuration;
			result *= (1.0f + Discount);
		}

		return result;
	}


	public float GetMaxCreditMoney()
	{
        var cfg = SpecialModifiersEconomy.Context;

        float aBaseMoney = cfg.BankOpBaseCreditMoney;

		int aPlayerLevel = Game.player.Level;
		// The loop adds BankOpLevelMoneyBase times 0, 1, ... up to the level, so level 3 adds 6
		// times that base before the discount is applied.
		for (int i = 0; i <= aPlayerLevel; i++)
		{
            aBaseMoney += cfg.BankOpLevelMoneyBase * i;
		}

		return aBaseMoney * (1.0f + Discount);
	}


	public BankOperation GetCreditOffer()
	{
		// No offer is made while a credit is open; deposits follow the same rule below.
		if ( CurrentCredit != null )
		{
			return null;
		}

        var cfg = SpecialModifiersEconomy.Context;

		float aMaxMoney = GetMaxCreditMoney();
        System.TimeSpan aDuration = System.TimeSpan.FromDays(cfg.BankOpMaxDurationDays);

		var aCredit = new Credit();
		aCredit.SetPreconditionMoney( aMaxMoney );
		aCredit.SetDuration( aDuration );
		aCredit.SetInterestRate( GetPercent( aCredit.Type, aDuration ) );

		return aCredit;
	}


    public BankOperation GetDepositOffer()
    {
        if (CurrentDeposit != null)
        {
            return null;
        }

        // The deposit offer is capped at the player's current money.
        float maxMoney = Game.player.Money;

        var cfg = SpecialModifiersEconomy.Context;
        System.TimeSpan duration = System.TimeSpan.FromDays(cfg.BankOpMaxDurationDays);

        var deposit = new Deposit();
        deposit.SetPreconditionMoney(maxMoney);
        deposit.SetDuration(duration);
        deposit.SetInterestRate(GetPercent(deposit.Type, duration));

        return deposit;
    }

	#endregion
}
