/*
 * Fades a smoke particle effect in and out at a town on the world map and then asks the town view
 * to remove it. The constructor spawns the smoke prefab and enters Start, which begins a 4-second
 * fade-in. Stop begins a fade-out of the same length. After that, one more timer period passes in
 * Destroy before OnTimer calls the town view's ClearTownSmoke. Update must be called every frame
 * with the frame time, because it drives the shared timer, and the timer's callback is what moves
 * the state forward.
 */
using UnityEngine;

public class TownSmokeEffect
{
    public enum EState
    {
        Idle,
        Start,
        Active,
        Stop,
        Destroy
    }

    private const float TimeDuration = 4f;
    private readonly WorldMapTownView _townView;
    private readonly ParticleSystem _particleSystem;
    private readonly Timer _timer;
    private readonly Color clrShow = UIHelper.GetColor(255, 255, 255, 255);
    private readonly Color clrHide = UIHelper.GetColor(255, 255, 255, 0);
    /// <summary>
    /// Starts at Idle, the enum default, so the constructor's assignment of Start always counts as
    /// a change and starts the timer.
    /// </summary>
    private EState _state;

    public TownSmokeEffect(WorldMapTownView townView)
    {
        _townView = townView;
        var ctx = SpecialModifiersGUI.Context;
        var go = Object.Instantiate(ctx.PrefTownSmoke);
        go.name = "SmokeEffect";
        var tr = go.transform;
        // The object has no parent yet, so this local position is a world position. SetParent with
        // worldPositionStays true keeps it in place when the object moves under the town view.
        tr.localPosition = townView.Model.SmokePos;
        tr.SetParent(_townView.transform, true);
        tr.localScale = new Vector3(0.05f,0.05f,0.1f);

        _particleSystem = go.GetComponent<ParticleSystem>();
        _timer = new Timer(TimeDuration, OnTimer);
        State = EState.Start;
    }

    public void Stop()
    {
        if (State == EState.Destroy)
        {
            // Stops a late Stop call from pulling the effect back from Destroy into a second
            // fade-out.
            return;
        }

        State = EState.Stop;
    }

    public void Clear()
    {
        Object.Destroy(_particleSystem.gameObject);
    }

    public EState State
    {
        get { return _state; }
        set
        {
            // Setting the same state again does nothing, so repeated Stop calls do not restart the
            // fade.
            if (_state == value)
            {
                return;
            }
            _state = value;

            switch (_state)
            {
                case EState.Start:
                case EState.Stop:
                case EState.Destroy:
                    _timer.Duration = TimeDuration;
                    _timer.Enable = true;
                    break;
            }
        }
    }

    public void Update(float dt)
    {
        // The timer runs first because its callback may change the state; the checks below then
        // see the new state.
        _timer.Update(dt);

        if (!_timer.Enable || State == EState.Destroy)
        {
            return;
        }

        switch (_state)
        {
            case EState.Start:
                // Only the alpha of the start color differs between clrHide and clrShow. At
                // Progress 0.5 the color is halfway between them, so the smoke is half faded in.
                _particleSystem.startColor = Color.Lerp(clrHide, clrShow, _timer.Progress);
                break;
            case EState.Stop:
                _particleSystem.startColor = Color.Lerp(clrShow, clrHide, _timer.Progress);
                break;
        }
    }

    private void OnTimer()
    {
        switch (_state)
        {
            // Snaps to the exact end color, because the last lerp frame may have stopped just
            // short of Progress 1.
            case EState.Start:
                _particleSystem.startColor = clrShow;
                State = EState.Active;
                break;
            case EState.Stop:
                _particleSystem.startColor = clrHide;
                State = EState.Destroy;
                break;
            case EState.Destroy:
                // Reached one full timer period after the fade-out ends. The town view removes the
                // effect here, not this class.
                _townView.ClearTownSmoke();
                break;
        }
    }
}
