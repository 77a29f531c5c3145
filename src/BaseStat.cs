/*
 * Abstract base for stats that holds the id, the value kind, a changed flag and an IStatImpl,
 * which the constructor always sets to StubStatImpl. Subclasses set kind and override only the
 * GetValue/SetValue pair for their type; the other pair throws NotImplementedException, so callers
 * check GetKind before choosing an overload.
 */
using System;
using UnityEngine;

public abstract class BaseStat
{
    protected EStatKind kind;
    protected EStat id;
    protected bool isChanged;

    protected IStatImpl statImpl;

    public abstract void Load();
    public abstract void Save();
    public abstract void Reset();

    protected BaseStat(EStat id)
    {
        this.id = id;
        statImpl = new StubStatImpl();
    }

    public EStatKind GetKind()
    {
        return kind;
    }

    /// <summary>
    /// Enum name of the id, used as the key passed to the stat implementation.
    /// </summary>
    public string StringId => id.ToString();

    public bool IsChanged()
    {
        return isChanged;
    }

    public void SetChanged()
    {
        isChanged = true;
        Debug.Log("Set changed " + StringId);
    }

    public void ResetChanged()
    {
        isChanged = false;
        Debug.Log("Reset changed " + StringId);
    }

    public virtual void Update(float dt)
    {
    }

    public virtual void GetValue(out int value)
    {
        throw new NotImplementedException();
    }

    public virtual void SetValue(int value)
    {
        throw new NotImplementedException();
    }

    public virtual void GetValue(out float value)
    {
        throw new NotImplementedException();
    }

    public virtual void SetValue(float value)
    {
        throw new NotImplementedException();
    }

    protected virtual void OnStatLoad()
    {
    }

    public void Destroy()
    {
        InnerDestroy();
    }

    public virtual void InnerDestroy()
    {
    }
}
