/*
 * Holds one prisoner's jail term and person id, taken from a PrisonerModifier and written back by
 * GetModifier. Term state, deposit and the term strings are recomputed from Game.timeLine.Date on
 * every access. The deposit shrinks linearly from BaseDeposit as the term passes.
 */
using System;
using UnityEngine;

public class Prisoner
{
    public Prisoner(PrisonerModifier modifier)
    {
        IsOwnedByPlayer = modifier.isOwnedByPlayer;
        PersonId = modifier.personId;
        StartJailDate = modifier.startJailDate;
        FinishJailDate = modifier.finishJailDate;
        // The rounded value is what GetModifier writes back.
        BaseDeposit = MathHelper.RoundIntegerPart(modifier.baseDeposit);
    }

    public bool IsOwnedByPlayer { get; private set; }
    public int PersonId { get; private set; }
    public DateTime StartJailDate { get; private set; }
    public DateTime FinishJailDate { get; private set; }
    public float BaseDeposit { get; private set; }
    
    /// <summary>
    /// Strictly after the finish date, so on the finish date itself the term is still running.
    /// </summary>
    public bool IsFinishedTerm { get { return Game.timeLine.Date > FinishJailDate; } }
    
    public Person Person { get { return Game.personPool.PersonById(PersonId); } }
    
    public float Deposit
    {
        get
        {
            if (IsFinishedTerm)
            {
                return 0f;
            }
            
            TimeSpan term = FinishJailDate - StartJailDate;
            
            // A term shorter than one whole day has no deposit, which also avoids dividing by zero
            // below.
            if ((int) term.TotalDays == 0)
            {
                return 0f;
            }
            
            TimeSpan elapsedTerm = Game.timeLine.Date - StartJailDate;
            // Example: a 60-day term with 15 days elapsed gives 0.25; with
            // depositDiscountByTimeRate 0.8 the decrease is 0.2, so a base of 1000 becomes 800
            // before rounding.
            float termDepositRate = (float) (elapsedTerm.TotalDays / term.TotalDays); 
            float depositDecreaseRate = JailManager.Holder.depositDiscountByTimeRate * termDepositRate;
            
            return MathHelper.RoundIntegerPart(BaseDeposit * (1f - depositDecreaseRate));
        }
    }
    
    public PrisonerModifier GetModifier()
    {
        return new PrisonerModifier
        {
            isOwnedByPlayer = IsOwnedByPlayer,
            personId = PersonId,
            baseDeposit = BaseDeposit,
            startJailDate = StartJailDate,
            finishJailDate = FinishJailDate
        };
    }
    
    public string RemainingTermToString()
    {
        // Both spans are truncated to whole days; 60 and 15 give 45 remaining.
        int allTerm = (int) (FinishJailDate - StartJailDate).TotalDays;
        int currentTerm = (int) (Game.timeLine.Date - StartJailDate).TotalDays;
        int remainingTerm = allTerm - currentTerm;
        
        return remainingTerm.ToString();
    }
    
    public string TermToString()
    {
        int allTerm = (int) (FinishJailDate - StartJailDate).TotalDays;
        int currentTerm = (int) (Game.timeLine.Date - StartJailDate).TotalDays;
        int remainingTerm = allTerm - currentTerm;
        
        // Renders as "45 15/60": remaining days highlighted, then elapsed over total in gray.
        return remainingTerm.ToString().SetColor(UIHelper.ClrHighlight) + " " + (currentTerm + "/" + allTerm).SetColor(Color.gray);
    }
}
