using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// Saves a dictionary as a list of its keys and a list of its values, in the same order.
/// </summary>
public sealed class DictionarySerializationSurrogate<TKey, TValue> : ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var dictionary = (Dictionary<TKey, TValue>)obj;
		info.AddValue("keys", new List<TKey>(dictionary.Keys));
		info.AddValue("values", new List<TValue>(dictionary.Values));
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		var keys = (List<TKey>)info.GetValue("keys", typeof(List<TKey>));
		var values = (List<TValue>)info.GetValue("values", typeof(List<TValue>));
		var dictionary = new Dictionary<TKey, TValue>(keys.Count);
		for (int i = 0; i < keys.Count; i++)
		{
			dictionary.Add(keys[i], values[i]);
		}
		return dictionary;
	}
}
