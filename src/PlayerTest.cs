/*
 * Test fixture driving a three-state Fsm<EState>. Idle's Enter and Leave flip the shared
 * _testChange field, which both Idle and Walk return as their next state, so updates alternate
 * between Idle and Walk. Setting testTransition makes Walk go to NoTransition, a state with no
 * callbacks at all.
 */
using System.Collections.Generic;
using NUnit.Framework;

internal class PlayerTest
{
    public enum EState
    {
        Idle,
        Walk,
        NoTransition
    }

    private Fsm<EState> _fsm;
    private EState _testChange;

    public bool updateWorks = false;
    public bool testTransition = false;

    public PlayerTest()
    {
        List<Fsm<EState>.State> states = new List<Fsm<EState>.State>();
        states.Add(new Fsm<EState>.State()
        {
            StateId = EState.Idle,

            Enter = 
                () =>
                {
                    // Entering Idle sets the target to Walk, so the first Update after
                    // construction moves to Walk.
                    _testChange = EState.Walk;
                },

            Update = 
                () =>
                {
                    updateWorks = true;
                },

            Leave =
                () =>
                { 
                    // Leaving Idle sets the target back to Idle, which Walk then returns on its
                    // next Update.
                    _testChange = EState.Idle;
                },

            Transition = 
                () =>
                {
                    return _testChange;
                }
        });
        states.Add(new Fsm<EState>.State()
        {
            StateId = EState.Walk,

            Transition =
                () =>
                {
                    if(testTransition)
                    {
                        return EState.NoTransition;
                    }
                    return _testChange;
                }
        });
        states.Add(new Fsm<EState>.State()
        {
            StateId = EState.NoTransition
        });
        _fsm = new Fsm<EState>(states, EState.Idle);
    }

    public bool Update(float deltaTime)
    {
        return _fsm.Update(deltaTime);
    }

    public EState GetState()
    {
        return _fsm.GetStateId();
    }

}
