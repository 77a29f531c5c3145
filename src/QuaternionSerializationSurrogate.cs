/*
 * Converts a Quaternion to four float entries, x, y, z and w, and back. The surrogate data and the
 * JSON object use the same keys, so both formats hold the same shape. Components are copied as
 * stored, with no normalization on either side, so a non-unit quaternion comes back unchanged.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves a Quaternion as its x, y, z and w.
/// </summary>
public sealed class QuaternionSerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var q = (Quaternion)obj;
		info.AddValue("x", q.x);
		info.AddValue("y", q.y);
		info.AddValue("z", q.z);
		info.AddValue("w", q.w);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		return new Quaternion((float)info.GetValue("x", typeof(float)), (float)info.GetValue("y", typeof(float)),
		                      (float)info.GetValue("z", typeof(float)), (float)info.GetValue("w", typeof(float)));
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var q = (Quaternion)value;
		serializer.Serialize(writer, new JObject { { "x", q.x }, { "y", q.y }, { "z", q.z }, { "w", q.w } });
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		// There is no null-token check here. A JSON null makes JObject.Load throw, and a missing
		// key makes Value<float>() throw, instead of yielding a default rotation.
		var jobject = JObject.Load(reader);
		return new Quaternion(jobject["x"].Value<float>(), jobject["y"].Value<float>(), jobject["z"].Value<float>(),
		                      jobject["w"].Value<float>());
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Quaternion);
	}
}
