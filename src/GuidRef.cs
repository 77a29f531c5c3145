 /*
  * A serializable reference by GUID string to an object of type T, resolved at run time through an
  * object manager found by reflection. Obj and Objects look up static methods on the closed
  * IObjManager<T, GuidRef<T>> type, and each logs an error and returns default or null when the
  * method lookup or the cast fails. Equality and hashing use only the GUID string, so refs built
  * from the same id or from the same GuidContext compare equal.
  */
 using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;


[Serializable]
public class GuidRef<T>
{
	[SerializeField]
	[JsonProperty]
	protected string strGuid;
	
	public GuidRef()
	{
		strGuid = System.Guid.NewGuid().ToString();
	}

	public GuidRef(string _strGuid)
	{
		strGuid = _strGuid;
	}

	public GuidRef(GuidRef<T> other)
	{
		strGuid = other.strGuid;
	}
	
	public GuidRef(GuidContext holder)
	{
		strGuid = holder.strGuid;
	}

	[JsonIgnore]
	public string Id
	{
		get { return strGuid; }
	}

	[JsonIgnore]
	public T Obj
	{
		get
		{
			Type type = typeof(IObjManager<T, GuidRef<T>>);
			System.Reflection.MethodInfo method = type.GetMethod("Instance");
			if (method == null)
			{
				Debug.LogError("IObjManager for class " + type.Name + " has no Instance() static method");
				return default(T);
			}

			// Instance is invoked with a null target, so it must be static, and its result must
			// implement the manager interface for the cast to succeed.
			IObjManager<T, GuidRef<T>> instance = method.Invoke(null, null) as IObjManager<T, GuidRef<T>>;

			if(instance == null)
			{
				Debug.LogError("Invalid IObjManager cast");
				return default(T);
			}
			
			return instance.Get(this);
		}
	}

	public static List<T> Objects
	{
		get
		{
			Type type = typeof(IObjManager<T, GuidRef<T>>);
			System.Reflection.MethodInfo method = type.GetMethod(type.Name + "Objects");
			if (method == null)
			{
				Debug.LogError("IObjManager for class " + type.Name + " has no " + type.Name + "Objects() static method");
				return null;
			}

			List<T> objects = method.Invoke(null, null) as List<T>;

			if (objects == null)
			{
				Debug.LogError("Invalid IObjManager cast");
				return null;
			}
			
			return objects;
		}
	}
	
    public override bool Equals(object obj)
	{
		GuidRef<T> other = obj as GuidRef<T>;
		return other != null && other.strGuid == strGuid;
    }
	
	public bool Equals(GuidRef<T> guidRef)
	{
		return guidRef != null && guidRef.strGuid == strGuid;
    }

	public override int GetHashCode()
	{
		return strGuid.GetHashCode();
	}
}
