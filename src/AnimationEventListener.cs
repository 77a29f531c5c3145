/*
 * Forwards animation events, dispatched by Unity by method name, to an AnimatedCharacterView.
 * Every handler does nothing until Init has supplied the listener.
 */
using UnityEngine;

public class AnimationEventListener : MonoBehaviour
{
        private AnimatedCharacterView _listener;
        /// <summary>
        /// Guards against events that fire before Init; those events are dropped rather than
        /// hitting a null listener.
        /// </summary>
        private bool _isInited = false;

        public void Init(AnimatedCharacterView listener)
        {
                _listener = listener;
                _isInited = true;
        }

	public void OnCoalDigComplete()
	{
                if(_isInited) _listener.OnCoalDigComplete();
        }

	public void OnCoalThrowed()
	{
                if(_isInited) _listener.OnCoalThrowed();
        }

	public void OnRearStart()
	{
                if(_isInited) _listener.OnRearStart();
        }

	public void OnRearComplete()
	{
                if(_isInited) _listener.OnRearComplete();
        }

	public void OnCannonBallInjected()
	{
                if(_isInited) _listener.OnCannonBallInjected();
        }

	public void OnStartReload()
	{
                if(_isInited) _listener.OnStartReload();
        }

	public void OnReloadComplete()
	{
                if(_isInited) _listener.OnReloadComplete();
        }

	public void OnHammerHit()
	{
		// The event name differs from the listener method it calls.
		if (_isInited) _listener.OnRepairHammerHit();
	}
}
