/*
 * Turns a GameObject into one string under the key gameObjectPath and back, for the
 * surrogate-based formatter and for Json.NET alike. Writing stores only what
 * SerializationUtilities.GetPrefabPath returns and nothing else about the object. Both read paths
 * hand that string to Load, so the two formats follow one rule: an empty path reads back as null.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves a GameObject as the path of its prefab and loads the prefab again from that path; an
/// object with no prefab path comes back as null.
/// </summary>
public sealed class GameObjectSerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		info.AddValue("gameObjectPath", SerializationUtilities.GetPrefabPath((GameObject)obj));
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		return Load((string)info.GetValue("gameObjectPath", typeof(string)));
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var go = (GameObject)value;
		// go == null uses Unity's equality, so a null or destroyed object writes an empty path,
		// which Load later turns into null.
		var path = go == null ? string.Empty : SerializationUtilities.GetPrefabPath(go);
		serializer.Serialize(writer, new JObject { { "gameObjectPath", path } });
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		// A JSON null is answered with null before JObject.Load runs, because JObject.Load would
		// throw on a token that does not start an object.
		if (reader.TokenType == JsonToken.Null)
		{
			return null;
		}
		var jobject = JObject.Load(reader);
		return Load(jobject.GetValue("gameObjectPath").Value<string>());
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(GameObject);
	}

	private static GameObject Load(string path)
	{
		return string.IsNullOrEmpty(path) ? null : Preloader.LoadGameObject(path);
	}
}
