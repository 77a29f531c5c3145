/*
 * Saves and loads objects of type T as JSON files wrapped in a binary envelope. Save serializes
 * with the shared Settings and optionally compresses the UTF-8 bytes. It then prepends a text
 * header made of the marker "Ishikari" and the uncompressed byte count in brackets, and optionally
 * encrypts the whole buffer. PreLoad reverses these steps in the opposite order, and Load
 * deserializes the recovered text. Both sides read the compression and encryption flags from the
 * same global context, so a file reads back only while those flags match the ones it was written
 * with.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public class JsonSerializer<T> where T : class
{
    private static bool _drawDebug = false;
    /// <summary>
    /// Created on first access and then cached; since it is static in a generic class, each closed
    /// type T gets its own instance.
    /// </summary>
    private static JsonSerializerSettings _settings;

    private static JsonSerializerSettings Settings
    {
        get
        {
            if (_settings == null)
            {
                // With reference preservation off, an object reachable twice is written twice and
                // loads back as two objects. A reference cycle makes serialization throw, which
                // Save catches and reports as failure.
                _settings = new JsonSerializerSettings()
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.None,
                    ReferenceLoopHandling = ReferenceLoopHandling.Error
                };

                // Members are resolved through SaveGameContractResolver, which creates no
                // JsonProperty for C# properties, and the converters below are registered in this
                // order.
                _settings.ContractResolver = new SaveGameContractResolver();

                _settings.Converters.Add(new AnimationCurveSerializationSurrogate());
                _settings.Converters.Add(new GameObjectSerializationSurrogate());
                _settings.Converters.Add(new Vector2SerializationSurrogate());
                _settings.Converters.Add(new Vector3SerializationSurrogate());
                _settings.Converters.Add(new QuaternionSerializationSurrogate());
                _settings.Converters.Add(new PrefabRefSerializationSurrogate());
                _settings.Converters.Add(new TextAssetRefSerializationSurrogate());
                _settings.Converters.Add(new SpriteRefSerializationSurrogate());
                _settings.Converters.Add(new WariantSerializationSurrogate());
            }

            return _settings;
        }
    }
// ReSharper disable once FunctionComplexityOverflow
    public static string PreLoad(FileStream fileStream)
    {
        // Reads the whole stream, decrypts it when save encryption is enabled, then validates the
        // header. The header must hold the marker, an opening bracket, decimal digits and a
        // closing bracket within the first 20 bytes. Any failure is logged and becomes a null
        // return rather than an exception. Disposing the BinaryReader also closes the caller's
        // stream.
        try
        {
            using (var reader = new BinaryReader(fileStream))
            {
                var bytes = reader.ReadBytes((int)fileStream.Length);
                int headHashLenght = "Ishikari".Length;
                //Encrypted data
                if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSaveObfuscation)
                {
                    // Passes the same marker length that Save passes to Encrypt.
                    bytes = SlidingObfuscator.Decrypt(bytes, headHashLenght, BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.encryptString);
                }

                // The minimum is the marker plus both brackets and one digit: 8 + 3 = 11 bytes.
                if (bytes.Length < "Ishikari".Length + 3)
                {
                    throw new Exception("Invalid header size");
                }

                string hash = Encoding.UTF8.GetString(bytes, 0, headHashLenght);
                if (hash != "Ishikari" || bytes[headHashLenght] != '[')
                {
                    throw new Exception("Invalid header");
                }

                var stringSize = string.Empty;
                bool checkHeader = false;

                // Size digits are read from index 9 while i is below 20, so the count can have at
                // most 10 digits. After the loop, i points just past the closing bracket, where
                // the body starts. Example: "Ishikari[1234]" gives stringSize "1234" and i = 14.
                int i = headHashLenght + 1;
                for (; i < 20 && i < bytes.Length; i++)
                {
                    var c = (char)bytes[i];
                    if (c == ']')
                    {
                        checkHeader = true;
                        i++;
                        break;
                    }

                    stringSize += c;
                }

                if (!checkHeader)
                {
                    throw new Exception("Invalid header");
                }

                int size;
                // The parsed number is the uncompressed body length and sizes the decompression
                // buffer below.
                if (!int.TryParse(stringSize, out size))
                {
                    throw new Exception("Invalid body size");
                }

                string result;
                if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSaveCompression)
                {
                    byte[] dezipSaveBytes = new byte[size];
                    if (!CompressionHelper.ZipDecompress(bytes, ref dezipSaveBytes, i))
                    {
                        throw new Exception("Could not decompress buffer");
                    }

                    //Compressed data
                    result = Encoding.UTF8.GetString(dezipSaveBytes, 0, dezipSaveBytes.Length);
                }
                else
                {
                    //Non Compressed data
                    result = Encoding.UTF8.GetString(bytes, i, bytes.Length - i);
                }

                return result;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Could not pre-load file: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Opens the file for reading; when createOnExists is true and the file is missing, an empty
    /// file is created. Errors from opening the file and from JsonConvert are not caught here and
    /// reach the caller. A null from PreLoad leaves data null and skips deserialization.
    /// </summary>
    public static T Load(string path, bool createOnExists = true)
    {
        T data = null;
        using (var fileStream = new FileStream(path, createOnExists ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.Read))
        {
            try
            {
                if (!fileStream.CanRead)
                {
                    throw new Exception("Can't read save file for path " + path);
                }

                var debugTimer = new Stopwatch();
                debugTimer.Start();

                var jsonText = PreLoad(fileStream);
                if (jsonText != null)
                {
                    data = JsonConvert.DeserializeObject<T>(jsonText, Settings);
                }

               

                debugTimer.Stop();
                if (_drawDebug)
                {
                    Debug.Log("JSON DESERIALIZATION " +
                          (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSaveObfuscation ? "with encryption: " : "without encryption: ") +
                          debugTimer.ElapsedMilliseconds + " Path : " + path);
                }
            }
            finally
            {
                fileStream.Dispose();
                fileStream.Close();    
            }
        }

        return data;
    }

    /// <summary>
    /// Returns true only after the bytes are written and the stream is closed. Every exception,
    /// from serialization, compression or file IO, is logged and yields false.
    /// </summary>
    public static bool Save(T data, string path)
    {
        bool success = false;

        try
        {
            //Directory creation
            string saveDirPath = Path.GetDirectoryName(path);
            // Path.GetDirectoryName returns null for a root or null path. That case is logged and
            // raised as an exception, which the outer catch reports.
            if (saveDirPath == null)
            {
                Debug.LogError($"Can't get directory name for path '{path}'");
                throw new DirectoryNotFoundException($"{path} is not valid!");
            }
                
            Directory.CreateDirectory(saveDirPath);

            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                var debugTimer = new Stopwatch();
                debugTimer.Start();

                using (var writer = new BinaryWriter(fileStream))
                {
                    var dataToString = JsonConvert.SerializeObject(data, Formatting.None, Settings);
                    var rawSaveBytes = Encoding.UTF8.GetBytes(dataToString);
                    byte[] compressedBytes;

                    if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSaveCompression)
                    {
                        var isSuccessCompress = CompressionHelper.ZipCompress(rawSaveBytes, out compressedBytes);
                        if (!isSuccessCompress)
                        {
                            throw new Exception("Could not compress buffer");
                        }
                    }
                    else
                    {
                        compressedBytes = rawSaveBytes;
                    }

                    var headerStringBuilder = new StringBuilder();
                    // The header stores the uncompressed length even when compression is on,
                    // because PreLoad uses it to size the decompression buffer. Example: a
                    // 1234-byte JSON text gives the header Ishikari[1234] followed by the body
                    // bytes.
                    headerStringBuilder.Append("Ishikari" + "[" + rawSaveBytes.Length + "]");

                    var headerBytes = Encoding.UTF8.GetBytes(headerStringBuilder.ToString());
                    var connectedBytes = CompressionHelper.CombineBytes(headerBytes, compressedBytes);

                    // Encryption covers header and body together, which is why PreLoad decrypts
                    // before reading the header.
                    if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSaveObfuscation)
                    {
                        var encodedBytes = SlidingObfuscator.Encrypt(connectedBytes, "Ishikari".Length, BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.encryptString);
                        writer.Write(encodedBytes);
                    }
                    else
                    {
                        writer.Write(connectedBytes);
                    }

                    writer.Close();
                }

                fileStream.Close();
                fileStream.Dispose();

                success = true;
                debugTimer.Stop();
                if (_drawDebug)
                {
                    Debug.Log("JSON SERIALIZATION " + (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSaveObfuscation ? "with encryption: " : "without encryption: ") + debugTimer.ElapsedMilliseconds);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Can't save file '{path}'\n Exception: {ex.Message}");
        }

        return success;
    }
}

/// <summary>
/// Json.NET trace writer that requests every level through a Verbose filter and prints each message
/// to the Unity console in a color chosen by level. Info messages are suppressed, and only the
/// level and message are printed.
/// </summary>
internal class UnityEngineTraceWrite : ITraceWriter
{
    public TraceLevel LevelFilter
    {
        get
        {
            return TraceLevel.Verbose;
        }
    }

    public void Trace(TraceLevel level, string message, Exception ex)
    {
        string traceColor = "black";
        bool traceEnabled = true;
        switch (level)
        {
            case TraceLevel.Error:
                traceColor = "red";
                break;
            case TraceLevel.Warning:
                traceColor = "yellow";
                break;
            case TraceLevel.Info:
                traceColor = "blue";
                traceEnabled = false;
                break;
            case TraceLevel.Off:
                traceColor = "magenta";
                break;
            default:
                traceColor = "black";
                break;
        }

        if (traceEnabled)
        {
            UnityEngine.Debug.Log("<color=" + traceColor + ">Level: " + level + "</color>. Message: " + message);
        }
    }
}
