/*
 * Stores a Texture2D by wrapping it in a Texture2DSerialized under the key texture. On read it
 * asks that object for a texture and calls Apply when one comes back, so the pixels are uploaded
 * before use. There is no Json.NET path.
 */
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Saves a texture's size and pixels through Texture2DSerialized.
/// </summary>
public sealed class Texture2DSerializationSurrogate : ISerializationSurrogate
{
	public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
	{
		info.AddValue("texture", new Texture2DSerialized((Texture2D)obj));
	}

	public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context,
	                                   ISurrogateSelector selector)
	{
		var texture = ((Texture2DSerialized)info.GetValue("texture", typeof(Texture2DSerialized))).GetTexture();
		if (texture != null)
		{
			texture.Apply();
		}
		return texture;
	}
}
