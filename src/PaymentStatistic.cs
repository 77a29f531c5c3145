/*
 * Tracks money flow per payment type for one date. PaymentRecord keeps incoming amounts in debet
 * and outgoing amounts in credit. PaymentStatistic keys these records by EPayment and creates
 * missing ones on demand through GetRecord. It converts to and from PaymentStatisticModifier, a
 * serializable snapshot that leaves out empty records.
 */
using System;
using System.Collections.Generic;
using System.Text;

[Serializable]
public class PaymentRecord
{
    public PaymentRecord()
    {
    }
    
    public PaymentRecord(EPayment type)
    {
        this.type = type;
    }
    
    /// <summary>
    /// Field-by-field copy of type, debet and credit into a new record.
    /// </summary>
    public PaymentRecord(PaymentRecord old)
    {
        type = old.type;
        debet = old.debet;
        credit = old.credit;
    }
    
    public EPayment type;
    public float debet;
    public float credit;
    
    public bool IsEmpty
    {
        get { return MathHelper.IsZero(debet) && MathHelper.IsZero(credit); }
    }
    
    /// <summary>
    /// Positive amounts add to debet; zero and negative amounts subtract from credit, so credit
    /// grows by the amount's magnitude. Example: credit 2 and Update(-5) gives credit 7, while
    /// Update(0) changes nothing.
    /// </summary>
    public void Update(float money)
    {
        if (money > 0f)
        {
            debet += money;
        }
        else
        {
            credit -= money;
        }
    }
    
    public void SetDebet(float money)
    {
        debet = money;
    }
    
    public void SetCredit(float money)
    {
        credit = money;
    }
}

public class PaymentStatistic
{
    public PaymentStatistic()
    {
        PaymentRecordMap = new Dictionary<EPayment, PaymentRecord>();
    } 
    
    public PaymentStatistic(DateTime date) : this()
    {
        Date = date;
    }

    /// <summary>
    /// Records from the modifier are stored as the same objects, not copies, and Dictionary.Add
    /// throws if the list holds two records of one type.
    /// </summary>
    public PaymentStatistic(PaymentStatisticModifier modifier)
    {
        Date = modifier.date;
        PaymentRecordMap = new Dictionary<EPayment, PaymentRecord>();

        if (modifier.recordList == null)
            return;
        
        foreach (PaymentRecord record in modifier.recordList)
        {
            PaymentRecordMap.Add(record.type, record);
        }
    }
    
    public DateTime Date { get; set; }
    
    public Dictionary<EPayment, PaymentRecord> PaymentRecordMap;

    public string DateToString()
    {
        // Japanese builds year, year unit, month, month unit; other languages use the full month
        // name, a comma and the year.
        if (LocalizationHelper.Language() == ELLanguage.Japanese)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Date.Year);
            sb.Append("yy".Localize(ELCategory.PhysUnits));
            sb.Append(Date.Month);
            sb.Append("month_jp".Localize(ELCategory.PhysUnits));
            return sb.ToString();
        }
        
        return LocalizationHelper.FullMonthNameToString(Date) + ", " + Date.Year;
    }
    
    /// <summary>
    /// A miss adds a new empty record to the map, so callers can call Update on the result without
    /// a null check.
    /// </summary>
    public PaymentRecord GetRecord(EPayment type)
    {
        if (PaymentRecordMap.ContainsKey(type))
        {
            return PaymentRecordMap[type];
        }
        
        PaymentRecord newRecord = new PaymentRecord(type);
        PaymentRecordMap.Add(type, newRecord);
        return newRecord;
    }
    
    public PaymentStatisticModifier GetModifier()
    {
        PaymentStatisticModifier modifier = new PaymentStatisticModifier();
        modifier.date = Date;
        modifier.recordList = new List<PaymentRecord>();

        foreach (KeyValuePair<EPayment, PaymentRecord> pair in PaymentRecordMap)
        {
            var value = pair.Value;
            // Zero records are dropped from the snapshot; after loading, GetRecord recreates them
            // on first use.
            if (value.IsEmpty)
                continue;
            
            modifier.recordList.Add(pair.Value);
        }
        
        return modifier;
    }
}

[Serializable]
public class PaymentStatisticModifier
{   
    public PaymentStatisticModifier()
    {
    }
    
    public DateTime date;
    public List<PaymentRecord> recordList;
}
