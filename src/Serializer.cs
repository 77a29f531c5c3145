/*
 * Reads and writes one object as a binary file: a string header written with BinaryWriter, then
 * the BinaryFormatter payload. Save builds the whole image in memory before it touches the file.
 * Load returns null for empty or unreadable files and for files whose header differs; other errors
 * reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class Serializer<T> where T : class
{
    public static T Load(string path, BinaryFormatter formatter, bool createOnExists = true)
    {
        T result = null;

        // When createOnExists is true, a missing file is created empty, and the length check below
        // turns that into a null result.
        using (var fs = new FileStream(path, createOnExists ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.Read))
        {
            try
            {
                if (!fs.CanRead)
                {
                    UnityEngine.Debug.LogWarning("Can't read save file for path "+path);
                    return null;
                }

                if (fs.Length == 0)
                {
                    return null;
                }

                using (var reader = new BinaryReader(fs))
                {
                    var watch = new Stopwatch();
                    watch.Start();

                    // ReadString consumes the length-prefixed header and leaves the stream at the
                    // payload, which the formatter reads next.
                    string header = reader.ReadString();
                    if (header != "Ishikari")
                    {
                        UnityEngine.Debug.LogWarning("Error in save file. Header = " + header);
                        return null;
                    }

                    // Deserialization errors are not caught here; they reach the caller after the
                    // stream is closed.
                    result = (T) formatter.Deserialize(fs);

                    watch.Stop();
                    UnityEngine.Debug.Log("BINARY DESERIALIZATION time "+watch.ElapsedMilliseconds+"ms. Path : "+path);
                }
            }
            finally
            {
                fs.Close();
            }
        }

        return result;
    }

    public static bool Save(T entity, string path, BinaryFormatter formatter)
    {
        var result = false;

        using (var ms = new MemoryStream())
        {
            using (var bw = new BinaryWriter(ms))
            {
                FileStream fs = null;

                try
                {
                    var watch = new Stopwatch();
                    watch.Start();

                    // The header goes first so that Load's ReadString matches it, and the
                    // formatter then appends to the same MemoryStream.
                    bw.Write("Ishikari");

                    formatter.Serialize(ms, entity);

                    var directoryName = Path.GetDirectoryName(path);
                    if (directoryName == null)
                    {
                        UnityEngine.Debug.LogError("Can't get directory name for path '"+path+"'");
                        result = false;
                    }

                    Directory.CreateDirectory(directoryName);
                    // FileMode.Create truncates the file, and it is opened only after
                    // serialization has succeeded, so a failed serialization leaves any existing
                    // file untouched.
                    fs = new FileStream(path, FileMode.Create, FileAccess.Write);

                    ms.WriteTo(fs);
                
                    result = true;

                    watch.Stop();
                    UnityEngine.Debug.Log("BINARY SERIALIZATION time: " + watch.ElapsedMilliseconds +"ms. Path: " + path);
                }
                catch (Exception e)
                {
                    // Any failure is logged, and Save returns false instead of throwing.
                    UnityEngine.Debug.LogError("Can't save entity to path '" + path + "'" + "\n Exception: " + e);
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
        }

        return result;
    }
}
