/*
 * Runs a callback once after a delay. Init stores the callback and starts a coroutine that waits
 * ttl seconds, then invokes the callback if it is set.
 */
using System;
using System.Collections;
using UnityEngine;

public class ProjectileAutoDestructor : MonoBehaviour
{
    private float _ttl;
    private Action _callback;

	public void Init(float ttl, Action callback)
    {
        _callback = callback;
        _ttl = ttl;
        StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        yield return new WaitForSeconds(_ttl);

        if (_callback != null)
        {
            _callback();
        }

        yield return null;
    }
}
