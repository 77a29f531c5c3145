/*
 * Builds a clock face under the object's ClockRoot child from a resource prefab and, once per game
 * minute, turns its minute and hour hands to match the game's time of day, playing a town clock
 * sound every three hours on the hour.
 */
using UnityEngine;

public class Clock:MonoBehaviour
{
	private const string ClockPrefPath = "Database/System/Architecture/Clock";
	private GameObject _minuteAxis;
	private GameObject _hourAxis;
	private bool _init = false;
    int _lastMinute;

	public void Start()
	{	
		Transform tr =  Extensions.GetTransformInChildren(this.transform, "ClockRoot");
		
		if(tr != null)
		{
			GameObject clockPref = Resources.Load(ClockPrefPath, typeof(GameObject)) as GameObject;
			if(clockPref == null)
				return;
			GameObject clock = Object.Instantiate(clockPref);
			clock.transform.parent = tr;
            Vector3 pos = Vector3.zero;
            pos.z -= 0.1f;
			clock.transform.localPosition = pos;
			clock.transform.localScale = Vector3.one * 0.9f;
			// Searches only this clock's own hierarchy by name, so each clock picks its own
			// hands.
			_minuteAxis = Extensions.GetTransformInChildren(clock.transform, "MinuteAxis").gameObject;
			_hourAxis = Extensions.GetTransformInChildren(clock.transform, "HourAxis").gameObject;

			_init = true;
		}
	}
	
	public void Update()
	{
		// Stays false when there is no ClockRoot child or the prefab fails to load.
		if(!_init)
			return;

        var time = Game.timeLine.Date.TimeOfDay;

        var minutes = (int)time.TotalMinutes;
        // Hands move only when the whole-minute count changes, not every frame.
        if (_lastMinute != minutes)
        {
            _lastMinute = minutes;

            Vector3 dir = Vector3.one * 90.0f;
            // 6 degrees per minute, offset by -90; at minute 15 the angle is 0.
            dir.x = 6 * time.Minutes - 90;
            _minuteAxis.transform.eulerAngles = dir;

            dir = Vector3.one * 90.0f;
            var hours = time.Hours % 12;
            // 30 degrees per hour plus the minute share, in integer arithmetic: at 3:30 this gives
            // 90 - 90 + 15 = 15 degrees.
            dir.x = 30 * (hours) - 90 + 30 * time.Minutes / 60;
            _hourAxis.transform.eulerAngles = dir;

            if (time.Minutes == 0)
            {
                var hour = time.Hours;
                // Chimes at hours 0, 3, 6 and so on up to 21.
                if ((hour % 3) == 0)
                {
                    if (Game.soundManager != null)
                        Game.soundManager.Play(ESoundUI.TownClock);
                }
            }
        }
	}
}
