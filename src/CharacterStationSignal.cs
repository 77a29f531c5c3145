/*
 * Shows a marker above a station that is hidden while the station belongs to the player and
 * otherwise animates in bursts. A delay timer of 2 to 5 random seconds enables a one-second
 * animation timer. When that animation ends, it re-arms the delay with a new random length and
 * picks the next effect at random: either a scale pulse or a spin. Update must be called every
 * frame with the current ownership, both to toggle visibility and to advance the timers.
 */
using UnityEngine;

public class CharacterStationSignal
{
	private const string prefPath = "Database/System/Cities/Dollar_view";
	/// <summary>
	/// Static, so the prefab is loaded from Resources once and shared by every instance.
	/// </summary>
	private static GameObject _prefab;
	private readonly Transform _transform;
	private readonly Timer _delayAnimationTimer;
	private readonly Timer _animationTimer;
	private bool _effect;

	public CharacterStationSignal(Transform root, bool isOwnedByPlayer)
    {
		if (_prefab == null)
		{
			_prefab = Resources.Load(prefPath, typeof (GameObject)) as GameObject;
		}
        if (_prefab == null)
		{
			Debug.LogError("Can't load prefab " + prefPath);

			// If the load fails the constructor leaves _transform and the timers unset. Update
			// then returns early on the null _transform.
			return;
		}
        var go = MonoBehaviour.Instantiate(_prefab);
        if (go != null)
        {
            _transform = go.transform;
            _transform.parent = root.transform;
            _transform.localPosition += new Vector3(0f, 3.2f, 0f);
            if (isOwnedByPlayer)
            {
                _transform.gameObject.SetActive(false);
            }
        }
		_delayAnimationTimer = new Timer(GetRndDelayTime(), OnTimerDelayAnimation);
		_animationTimer = new Timer(1, OnTimerAnimation);
		_delayAnimationTimer.Enable = true;
	}

	public void Update(bool isOwnedByPlayer)
	{
		if (_transform == null)
	    {
	        return;
	    }
        var isActive = _transform.gameObject.activeSelf;
		// The toggle happens only when the visibility disagrees with ownership. The isActive read
		// above the toggle still decides this frame, so a newly shown marker starts animating on
		// the next call.
		if (isActive == isOwnedByPlayer)
		{
			_transform.gameObject.SetActive(!isOwnedByPlayer);
		}
        if (isActive)
        {
            _animationTimer.Update(Time.deltaTime);
            _delayAnimationTimer.Update(Time.deltaTime);
            if (_animationTimer.Enable)
            {
                if (_effect)
                {
                    // Treating Progress as 0 to 1, the scale rises from 1 to 1.2 over the first
                    // half and falls back over the second. For example, 0.25 and 0.75 both give
                    // 1.1.
                    var scale = _animationTimer.Progress;
                    if (scale < 0.5f)
                    {
                        scale *= 2f;
                        _transform.localScale = Vector3.one * (1f + 0.2f * scale);
                    }
                    else
                    {
                        scale -= 0.5f;
                        scale *= 2f;
                        _transform.localScale = Vector3.one * (1f + 0.2f * (1f - scale));
                    }
                }
                else
                {
				    // At 180 degrees per second, one animation second turns the marker half a
				    // revolution.
				    _transform.Rotate(Vector3.up, 180f * Time.deltaTime);
			    }
            }
        }
	}

	private void OnTimerDelayAnimation()
	{
		_animationTimer.Enable = true;
	}

	private void OnTimerAnimation()
	{
		_delayAnimationTimer.Duration = GetRndDelayTime();
		_delayAnimationTimer.Enable = true;
		// _effect starts false, so the first burst after construction is always a spin.
		_effect = Random.value > 0.5f;
	}

	private float GetRndDelayTime()
	{
		return 2f + 3f * Random.value;
	}
}
