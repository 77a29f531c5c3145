/*
 * Holds the current BaseState and notifies two delegates when it is replaced. The setter stores
 * the value first, then invokes OnStateChanged and then OnStateChangedDistinct with (new,
 * previous), each only when the previous and new states differ under !=. Both constructors go
 * through the setter, and the parameterless one starts at Factory.None.
 */
using System;

[Serializable]
public class StateHolder
{
    public StateHolder()
        : this(BaseState.Factory.None)
    {
    }

    public StateHolder(BaseState state)
    {
        State = state;
    }

    public OnStateChanged OnStateChanged { get; set; }

    public OnStateChanged OnStateChangedDistinct { get; set; }

    public BaseState State
    {
        get { return _state; }
        set
        {
            var prevState = _state;
            _state = value;

            // The delegate is copied into a local first, so the null check and the invocation see
            // the same delegate instance.
            var tmpChangedDelegate = OnStateChanged;
            if (prevState != _state && tmpChangedDelegate != null)
            {
                tmpChangedDelegate(value, prevState);
            }

            if (prevState != value)
            {
                OnStateChanged tmpChangedDelegateDistinct;
                if ((tmpChangedDelegateDistinct = OnStateChangedDistinct) != null)
                {
                    tmpChangedDelegateDistinct(value, prevState);
                }
            }
        }
    }

    private BaseState _state;
}
