/*
 * Writes a SpriteRef as one string under assetRefPath and rebuilds it by passing that string to
 * the SpriteRef constructor, for the surrogate formatter and Json.NET alike. No loading call
 * happens here, so how the sprite is found rests on that constructor.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Saves a SpriteRef as its "resourcePath:spriteName" path and finds the sprite again from it.
/// </summary>
public sealed class SpriteRefSerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var assetRef = (SpriteRef)obj;
		// A null reference is written as an empty path, and both read paths always construct a
		// SpriteRef. So null comes back as a SpriteRef built from "", not as null.
		info.AddValue("assetRefPath", assetRef == null ? string.Empty : assetRef.path);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		return new SpriteRef((string)info.GetValue("assetRefPath", typeof(string)));
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var assetRef = (SpriteRef)value;
		serializer.Serialize(writer, new JObject { { "assetRefPath", assetRef == null ? string.Empty : assetRef.path } });
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		var jobject = JObject.Load(reader);
		return new SpriteRef(jobject.GetValue("assetRefPath").Value<string>());
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(SpriteRef);
	}
}
