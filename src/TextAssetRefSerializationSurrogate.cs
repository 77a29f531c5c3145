/*
 * Stores a TextAssetRef as its path under assetRefPath and rebuilds it through Load, which asks
 * Resources.Load for a TextAsset at that path. The surrogate and Json.NET read paths share Load,
 * so the same path gives the same result in both formats.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves a TextAssetRef as its path and loads the text asset again from that path.
/// </summary>
public sealed class TextAssetRefSerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var assetRef = (TextAssetRef)obj;
		info.AddValue("assetRefPath", assetRef == null ? string.Empty : assetRef.path);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		return Load((string)info.GetValue("assetRefPath", typeof(string)));
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var assetRef = (TextAssetRef)value;
		serializer.Serialize(writer, new JObject { { "assetRefPath", assetRef == null ? string.Empty : assetRef.path } });
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		var jobject = JObject.Load(reader);
		return Load(jobject.GetValue("assetRefPath").Value<string>());
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(TextAssetRef);
	}

	private static TextAssetRef Load(string path)
	{
		// Resources.Load gives null when nothing is at the path, and as gives null when the asset
		// is not a TextAsset. In those cases, and for an empty path, the result still keeps the
		// path but has obj null. Example: a null ref saved as "" reads back as a TextAssetRef with
		// path "" and obj null.
		var asset = string.IsNullOrEmpty(path) ? null : Resources.Load(path, typeof(TextAsset)) as TextAsset;
		return new TextAssetRef { obj = asset, path = path };
	}
}
