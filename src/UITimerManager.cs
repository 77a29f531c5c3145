/*
 * Shares repeating timers among UI users, keyed by interval. It counts users per interval, so a
 * timer is dropped only when its last user removes it. Update advances every shared timer by dt
 * and re-enables any that were disabled.
 */
using System.Collections.Generic;

public class UITimerManager
{
    public class TimerItem
    {
        public Timer timer;
        /// <summary>
        /// Starts at 1 for the user whose Add created the item.
        /// </summary>
        public int usersCounter = 1;

        public TimerItem(float interval)
        {
            timer = new Timer(interval, true);
            timer.Enable = true;
        }
    }

    readonly Dictionary<float, TimerItem> _dictionary = new Dictionary<float, TimerItem>();

    public void Update(float dt)
    {
        foreach (var kvp in _dictionary)
        {
            var holder = kvp.Value.timer;
            // Because of this re-enable, a user who turns a shared timer off only pauses it until
            // the next Update.
            if (!holder.Enable) holder.Enable = true;
            kvp.Value.timer.Update(dt);
        }
    }

    public Timer Add(float key)
    {
        if (_dictionary.ContainsKey(key))
        {
            _dictionary[key].usersCounter++;
            return _dictionary[key].timer;
        }
        var timerItem = new TimerItem(key);
        _dictionary.Add(key, timerItem);
        return timerItem.timer;
    }

    public void Remove(float key)
    {
        if (_dictionary.ContainsKey(key))
        {
            var timerItem = _dictionary[key];
            if(timerItem.usersCounter > 1)
            {
                timerItem.usersCounter--;
                return;
            }
            _dictionary.Remove(key);
        }
    }

    /// <summary>
    /// A missing key is created through Add, which counts a user, so a matching Remove is needed to
    /// drop the timer.
    /// </summary>
    public Timer GetTimer(float key)
    {
        if (!_dictionary.ContainsKey(key))
        {
            Add(key);
        }
        return _dictionary[key].timer;
    }

    public void Clear()
    {
        _dictionary.Clear();
    }
}
