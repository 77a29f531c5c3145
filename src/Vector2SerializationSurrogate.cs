/*
 * Converts a Vector2 to two float entries, x and y, and back, using the same keys for the
 * surrogate formatter and for Json.NET.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves a Vector2 as its x and y.
/// </summary>
public sealed class Vector2SerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var v = (Vector2)obj;
		info.AddValue("x", v.x);
		info.AddValue("y", v.y);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		return new Vector2((float)info.GetValue("x", typeof(float)), (float)info.GetValue("y", typeof(float)));
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var v = (Vector2)value;
		serializer.Serialize(writer, new JObject { { "x", v.x }, { "y", v.y } });
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		var jobject = JObject.Load(reader);
		// Only x and y are read, and other keys are ignored. A JSON null makes JObject.Load throw
		// and a missing key makes Value<float>() throw, rather than giving a zero vector.
		return new Vector2(jobject["x"].Value<float>(), jobject["y"].Value<float>());
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Vector2);
	}
}
