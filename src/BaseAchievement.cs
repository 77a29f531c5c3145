/*
 * Tracks one achievement's unlocked state and a changed flag, and hands load and unlock to an
 * IAchievementImpl, which the constructor always sets to StubAchievementImpl. Unlock marks the
 * achievement achieved and changed, fires the OnAchievementAchieved delegate, then asks the
 * implementation to unlock. Load overwrites the state, name and description with what the
 * implementation reports.
 */
using UnityEngine;

public class BaseAchievement
{
	private EAchievement _id;

	private string _name;

	private string _description;

	private bool _isAchieved;

	private bool _isChanged;

	private IAchievementImpl _achievementImpl;

	public OnAchievementAchieved OnAchievementAchieved
	{
		get;
		set;
	}

	public bool IsChanged()
	{
		return _isChanged;
	}

	public void SetChanged()
	{
		_isChanged = true;
	}

	public void ResetChanged()
	{
		_isChanged = false;
	}

	public string StringId => _id.ToString();

	public BaseAchievement(EAchievement id)
	{
		_achievementImpl = new StubAchievementImpl();
		_id = id;
		_isAchieved = false;
	}

	public void SetAchieved()
	{
		_isAchieved = true;
		OnAchieved();
	}

	public bool IsAchieved()
	{
		return _isAchieved;
	}

	public virtual void Update(float dt)
	{
	}

	public void Load()
	{
		// All three out fields are overwritten here, so any earlier Unlock or Reset is replaced by
		// what the implementation reports.
		_achievementImpl.Load(StringId, out _isAchieved, out _name, out _description);
		if (_name == null)
		{
		}
		if (_description == null)
		{
		}
	}

	/// <summary>
	/// Clears only local state; the implementation is not told.
	/// </summary>
	public void Reset()
	{
		Debug.Log("Reseting... " + StringId);
		_isAchieved = false;
		ResetChanged();
	}

	public bool Unlock()
	{
		Debug.Log("Unlock... " + StringId + " " + _isAchieved);
		// An achievement that is already achieved returns true without calling the implementation
		// or setting the changed flag again.
		if (_isAchieved)
		{
			return true;
		}
		SetAchieved();
		SetChanged();
		return _achievementImpl.Unlock(StringId);
	}

	public void Destroy()
	{
		InnerDestroy();
	}

	public virtual void InnerDestroy()
	{
	}

	protected void OnAchieved()
	{
		OnAchievedInternal();
		if (this.OnAchievementAchieved != null)
		{
			this.OnAchievementAchieved(this);
		}
	}

	protected virtual void OnAchievedInternal()
	{
	}
}
