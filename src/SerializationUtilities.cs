using UnityEngine;
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif



public static class SerializationUtilities
{
	public static bool GetPathForSerialization<T>(T obj, ref string opath) where T : UnityEngine.Object
	{
		return false;
	}

	public static string GetPrefabPath(GameObject go)
	{
		string path = string.Empty;
		return path;
	}
}

public sealed class BoundsSerializationSurrogate: ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		Bounds bounds = (Bounds)obj;

		info.AddValue("cx", bounds.center.x);
		info.AddValue("cy", bounds.center.y);
		info.AddValue("cz", bounds.center.z);

		info.AddValue("sx", bounds.size.x);
		info.AddValue("sy", bounds.size.y);
		info.AddValue("sz", bounds.size.z);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		Bounds bounds = (Bounds)obj;

		bounds.center = new Vector3((float)info.GetValue("cx", typeof(float)),
		                            (float)info.GetValue("cy", typeof(float)),
		                            (float)info.GetValue("cz", typeof(float)));

		bounds.size = new Vector3((float)info.GetValue("sx", typeof(float)),
		                          (float)info.GetValue("sy", typeof(float)),
		                          (float)info.GetValue("sz", typeof(float)));

		return bounds;
	}
}

#region PrefabReference

/// <summary>
/// Сериализует приватные ссылки на assets (GameObjects без сцены)
/// в JSON, разворачивает ссылки в public члены типа "GameObject".
/// </summary>
/// 
public sealed class PrefabRefSerializationSurrogate: JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		PrefabRef assetRef = (PrefabRef)obj;
		if (assetRef == null) {
			info.AddValue("prefabRefPath", string.Empty);
			return;
		}
		string path = assetRef.path;
		info.AddValue("prefabRefPath", path);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		Debug.Log("USING   DEFAULT   PrefabRefSerializationSurrogate");
	
		var path = (string)info.GetValue("prefabRefPath", typeof(string));
		var go = Preloader.LoadGameObject(path);

		var assetRef = new PrefabRef {obj = go, path = path};
		return assetRef;
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		PrefabRef assetRef = (PrefabRef)value;

		var jobject = new JObject();
		if (assetRef == null) {
			jobject.Add("prefabRefPath", string.Empty);
		}
		else
		{
			string path = assetRef.path;
			jobject.Add("prefabRefPath", path);
		}

		serializer.Serialize(writer, jobject);
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(PrefabRef);
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		var jobject = JObject.Load(reader);
		var path = jobject.GetValue("prefabRefPath").Value<string>();
		var go = Preloader.LoadGameObject(path);

		var assetRef = new PrefabRef {obj = go, path = path};
		return assetRef;
	}
}

#endregion

#region AssetReference

public sealed class AssetRefSerializationSurrogate<TT>: ISerializationSurrogate where TT : UnityEngine.Object, new()
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		AssetRef<TT> assetRef = (AssetRef<TT>)obj;
		if (assetRef == null) {
			info.AddValue("assetRefPath", string.Empty);
			return;
		}
		string path = assetRef.path;
		SerializationUtilities.GetPathForSerialization(assetRef.obj, ref path);

		info.AddValue("assetRefPath", path);
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		var path = (string)info.GetValue("assetRefPath", typeof(string));
		var assets = string.IsNullOrEmpty(path) ?
			new TT() :
				Resources.Load(path, typeof(TT)) as TT;
		
		var assetRef = new AssetRef<TT> {obj = assets, path = path};
		return assetRef;
	}
}

#endregion

#region AnimationCurve

/// <summary>
/// Сериализует анимационные кривые. Пока хранит только ключевые кадры.
/// </summary>
public sealed class AnimationCurveSerializationSurrogate: JsonConverter, ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context) {
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector )
	{
		return new AnimationCurve();
	}

	public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
	{
		var curve = (AnimationCurve)value;

		var ja = new JArray();
		for (var i = 0; i < curve.keys.Length; ++i) {
			var key = curve.keys[i];

			var jb = new JObject();
			jb.Add("time", key.time);
			jb.Add("val", key.value);
			jb.Add("iTan", key.inTangent);
			jb.Add("oTan", key.outTangent);
			jb.Add("tMode", key.tangentMode);

			ja.Add(jb);
		}

		serializer.Serialize(writer, ja);
	}

	public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue,
	                                       JsonSerializer serializer)
	{
		var curve = new AnimationCurve();

		var ja = JArray.Load(reader);
		if (ja != null) {
			foreach (var item in ja) {
				var time = item["time"].Value<float>();
				var val = item["val"].Value<float>();
				var inTan = item["iTan"].Value<float>();
				var outTan = item["oTan"].Value<float>();
				var tanMode = item["tMode"].Value<int>();

				var key = new Keyframe(time, val, inTan, outTan);
				key.tangentMode = tanMode;

				curve.AddKey(key);
			}
		}

		return curve;
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(AnimationCurve);
	}
}

#endregion


public sealed class HashSetSerializationSurrogate<TT>: ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		var hashSet = (HashSet<TT>)obj;
		var list = new List<TT>(hashSet);
		info.AddValue("hashSetAsList", list);
	}


	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		var list = (List<TT>)info.GetValue("hashSetAsList", typeof(List<TT>));
		var hashSet = new HashSet<TT>(list);
		return hashSet;
	}
}
