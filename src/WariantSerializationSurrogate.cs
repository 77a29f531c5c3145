/*
 * Saves a Wariant as three entries, name, showName and the values list, for the surrogate
 * formatter and for Json.NET. It rebuilds one by constructing a Wariant from the name and then
 * assigning the other two fields. Both write paths call ApplyValues before reading any field. Both
 * read paths assign the stored list straight to values and call nothing further on it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Saves a Wariant as its name, showName and value strings, written from its parsed values first.
/// </summary>
public sealed class WariantSerializationSurrogate : JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var wariant = (Wariant)obj;
		wariant.ApplyValues();
		info.AddValue("name", wariant.name);
		info.AddValue("showName", wariant.showName);
		// Stores a new list, so later edits to wariant.values do not reach the saved entry. A null
		// values list makes this List constructor throw.
		info.AddValue("values", new List<string>(wariant.values));
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		var wariant = new Wariant((string)info.GetValue("name", typeof(string)));
		wariant.showName = (bool)info.GetValue("showName", typeof(bool));
		wariant.values = (List<string>)info.GetValue("values", typeof(List<string>));
		return wariant;
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var wariant = (Wariant)value;
		wariant.ApplyValues();
		var jobject = new JObject();
		jobject.Add("name", wariant.name);
		jobject.Add("showName", wariant.showName);
		jobject.Add("values", new JArray(wariant.values));
		serializer.Serialize(writer, jobject);
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		// A JSON null reads as a null Wariant instead of reaching JObject.Load, which would throw
		// on it.
		if (reader.TokenType == JsonToken.Null)
		{
			return null;
		}
		var jobject = JObject.Load(reader);
		var wariant = new Wariant(jobject["name"].Value<string>());
		wariant.showName = jobject["showName"].Value<bool>();
		wariant.values = jobject["values"].ToObject<List<string>>();
		return wariant;
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Wariant);
	}
}
