/*
 * Pairs a resource path with an optional loaded object of type T. Only the path is written to
 * JSON, and Name returns the text after the last slash.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class AssetRef<T>
{
    [JsonIgnore]
    public T obj;

    [NonLocalizable]
    public string path;

    public AssetRef() { }

    [JsonIgnore]
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            var strings = path.Split(new char[] { '/' });
            // Split always returns at least one element, so "a/b/c" gives "c".
            return strings.Length > 0 ? strings[strings.Length - 1] : path;
        }
    }

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(path);
    }
}
