/*
 * Makes the view of person puid show a localized speech line for sayTime seconds. The action
 * completes once an internal timer, advanced by UpdateAction, reaches sayTime. The first
 * IsComplete check that finds the timer expired also calls OnComplete, and only once.
 */
using UnityEngine;

public class PersonSayAction : GameAction
{
    public int puid;
    [Multiline]
    public string text;
    public float sayTime;

    private float _timer;
    /// <summary>
    /// Set only after Say succeeds, so the timer of a disabled action never advances.
    /// </summary>
    private bool _isStarted;
    private bool _completed;

    public override GameActionType Actiontype
    {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal()
    {
        Person person = Game.personPool.PersonById(puid);
        if (person != null && person.characterController.View != null)
        {
            person.characterController.View.Say(text.Localize(ELCategory.Talk), sayTime);
            _timer = 0.0f;
            _completed = false;
            _isStarted = true;
        }
        else
        {
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get 
        {
            // With sayTime 2 and updates of 0.5, the fourth update brings _timer to 2.0 and this
            // check becomes true.
            var complete = _timer >= sayTime;

            // _completed limits OnComplete to a single call however often IsComplete is read.
            if (complete && _completed == false)
            {
                _completed = true;
                OnComplete();
            }
            return _timer >= sayTime;
        }
    }

    public override void UpdateAction(float dt)
    {
        if(_isStarted)
        {
            _timer += dt;
        }
    }

    public void OnComplete()
    {
    }
}
