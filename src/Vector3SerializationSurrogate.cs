/*
 * Converts a Vector3 to three float entries, x, y and z, and back. The surrogate data and the JSON
 * object use the same keys, so one shape serves both formats and either can be read by the
 * matching method of the other.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves a Vector3 as its x, y and z.
/// </summary>
public sealed class Vector3SerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var v = (Vector3)obj;
		info.AddValue("x", v.x);
		info.AddValue("y", v.y);
		info.AddValue("z", v.z);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		return new Vector3((float)info.GetValue("x", typeof(float)), (float)info.GetValue("y", typeof(float)),
		                   (float)info.GetValue("z", typeof(float)));
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var v = (Vector3)value;
		serializer.Serialize(writer, new JObject { { "x", v.x }, { "y", v.y }, { "z", v.z } });
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		var jobject = JObject.Load(reader);
		// Keys other than x, y and z are ignored. The token must be a JSON object holding all
		// three, otherwise JObject.Load or Value<float>() throws instead of yielding Vector3.zero.
		return new Vector3(jobject["x"].Value<float>(), jobject["y"].Value<float>(), jobject["z"].Value<float>());
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Vector3);
	}
}
