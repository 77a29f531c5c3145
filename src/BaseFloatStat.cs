/*
 * Float-valued stat whose SetValue stores the value, marks it changed and pushes it to the stat
 * implementation in one step; Reset zeroes the value and clears the flag without pushing.
 */
using UnityEngine;

public class BaseFloatStat : BaseStat
{
    private float value;

    public BaseFloatStat(EStat id) : base(id)
    {
        kind = EStatKind.FLOAT;
    }

    public override void Load()
    {
        statImpl.Load(StringId, out value);
        OnStatLoad();
    }

    public override void GetValue(out float value)
    {
        value = this.value;
    }

    public override void SetValue(float value)
    {
        this.value = value;
        Save();
    }

    public override void Save()
    {
        SetChanged();
        statImpl.Save(StringId, value);
    }

    public override void Reset()
    {
        Debug.Log("Reseting... " + StringId);
        value = 0f;
        ResetChanged();
    }
}
