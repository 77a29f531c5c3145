using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Work done on a thread of its own. Start runs ThreadFunction there; the owner calls Update from
/// the main thread, which calls OnFinished once, after the work is done.
/// </summary>
public abstract class ThreadJob
{
    private readonly object _lock = new object();
    private bool _isRunning;
    private bool _isDone;
    private bool _isFinished;
    private Thread _thread;

    public bool IsRunning
    {
        get { lock (_lock) { return _isRunning; } }
    }

    public bool IsDone
    {
        get { lock (_lock) { return _isDone; } }
    }

    public virtual void Start()
    {
        lock (_lock)
        {
            _isRunning = true;
        }
        _thread = new Thread(Run);
        _thread.Start();
    }

    /// <summary>
    /// Returns true on the call that finished the job.
    /// </summary>
    public virtual bool Update()
    {
        if (!IsDone || _isFinished)
        {
            return false;
        }

        _isFinished = true;
        OnFinished();
        return true;
    }

    protected abstract void ThreadFunction();

    protected virtual void OnFinished()
    {
    }

    private void Run()
    {
        try
        {
            ThreadFunction();
        }
        catch (Exception e)
        {
            // As the engine does with a failing thread, the error is only logged.
            Debug.LogError(e.ToString());
        }
        finally
        {
            lock (_lock)
            {
                _isRunning = false;
                _isDone = true;
            }
        }
    }
}
