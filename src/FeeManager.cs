/*
 * Keeps unpaid fees in first-in, first-out order. On each update it collects them from the front
 * and stops at the first fee that stays unpaid, so later fees wait until earlier ones are cleared.
 * The queue is copied into lists for display and saving, and Load appends saved fees to it.
 */
using System.Collections.Generic;

public class FeeManager
{
    private readonly Queue<Fee> _feeQueue = new Queue<Fee>();

    public List<Fee> GetFeeList()
    {
        List<Fee> list = new List<Fee>();
        foreach (Fee fee in _feeQueue)
        {
            list.Add(fee);
        }
        return list;
    }

    public void Add(Fee fee)
    {
        // Null fees and fees whose amount is zero are ignored and never enter the queue.
        if (fee == null || fee.feeMoney.IsZero())
        {
            return;
        }

        _feeQueue.Enqueue(fee);
        if (UIManager.IsAlive)
        {
            UIManager.instance.UpdateEventPanel();
        }
    }

    public void Update()
    {
        if (_feeQueue.Count == 0)
        {
            return;
        }

        bool updateUI = false;

        while (_feeQueue.Count > 0)
        {
            // A partly paid fee stays at the front with its reduced amount, and is retried on the
            // next Update.
            if (_feeQueue.Peek().CheckPayment(ref updateUI))
            {
                _feeQueue.Dequeue();
            }
            else
            {
                break;
            }
        }

        // Any payment attempt that took money triggers a single panel refresh after the loop.
        if (updateUI && UIManager.IsAlive)
        {
            UIManager.instance.UpdateEventPanel();
        }
    }

    [System.Serializable]
    public class Data
    {
        public List<Fee> feeList;

        public Data()
        {
            feeList = new List<Fee>();
        }

        public Data(IEnumerable<Fee> feeList) : this()
        {
            this.feeList = new List<Fee>(feeList);
        }
    }

    public static Data GetInitData()
    {
        return new Data {
            feeList = new List<Fee>()
        };
    }

    public Data GetSaveDate()
    {
        Data data = new Data();
        data.feeList = new List<Fee>();
        foreach (Fee unit in _feeQueue)
        {
            data.feeList.Add(unit);
        }
        return data;
    }

    /// <summary>
    /// Saved fees are appended behind any already queued, keeping their saved order.
    /// </summary>
    public void Load(Data data)
    {
        if (data == null || data.feeList == null)
        {
            return;
        }

        foreach (Fee unit in data.feeList)
        {
            _feeQueue.Enqueue(unit);
        }
    }

    public List<string> FeeTxtList
    {
        get
        {
            List<string> list = new List<string>();

            foreach (var fee in _feeQueue)
            {
                list.Add(fee.beneficiaryName + ", " + UIHelper.MoneyToString(fee.feeMoney, true, false));
            }

            return list;
        }
    }
}
