/*
 * Logs every save and load. Loads always give 0, so stats start at zero after each Load, and saved
 * values are written only to the log.
 */
using UnityEngine;

public class StubStatImpl : IStatImpl
{
	public void Save(string id, float value)
	{
		Debug.Log("StubStatImpl::Save for: " + id + " val(float): " + value);
	}

	public void Save(string id, int value)
	{
		Debug.Log("StubStatImpl::Save for: " + id + " val(int): " + value);
	}

	public void Load(string id, out float value)
	{
		value = 0f;
		Debug.Log("StubStatImpl::Load for: " + id + " val(float)");
	}

	public void Load(string id, out int value)
	{
		value = 0;
		Debug.Log("StubStatImpl::Load for: " + id + " val(int)");
	}
}
