/*
 * Pools NUBalloon instances. GetBalloon reuses the first balloon that is neither active nor
 * suspended, or else creates a new one and keeps it. Update advances only active, unsuspended
 * balloons. Clear destroys every balloon and empties the pool.
 */
using System.Collections.Generic;

public class NUBalloonManager {
    private readonly List<NUBalloon> _pool;

    public NUBalloonManager() {
        _pool = new List<NUBalloon>();
    }

    /// <summary>
    /// Получить бубен из пула
    /// </summary>
    public NUBalloon GetBalloon() {
        for (int i = 0; i < _pool.Count; i++) {
            if (!_pool[i].IsActive && !_pool[i].IsSuspended) {
                return _pool[i];
            }
        }
        var n = new NUBalloon();
        _pool.Add(n);
        return n;
    }

    /// <summary>
    /// Обновить. Двигает бубны.
    /// </summary>
    public void Update(float dt) {
        for (int i = 0; i < _pool.Count; i++) {
             var b = _pool[i];
            if (_pool[i].IsActive && !_pool[i].IsSuspended) {
                b.Update(dt);
            }
        }
    }


    /// <summary>
    /// Each balloon's prefab instance is destroyed before the list is cleared.
    /// </summary>
    public void Clear() {

        foreach (var e in _pool) {
            e.Destroy();
        }
        _pool.Clear();
    }
}
