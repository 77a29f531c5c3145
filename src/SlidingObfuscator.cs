/// <summary>
/// XORs a byte array in place from startIndex on, cycling the key over the data. After each use a
/// key byte is rotated by one bit: left at an even index, right at an odd one. The key schedule
/// never depends on the data, so Decrypt reruns Encrypt to restore the input.
/// </summary>
public class SlidingObfuscator
{

	public static byte[] Encrypt(byte[] srcBytes,int startIndex, string key)
	{
		int lenKey = key.Length;
		byte[] byteKey = new byte[lenKey];
		for (int i = 0 ; i < lenKey; i++)
		{
			// Each char keeps only its low 8 bits.
			byteKey[i] = (byte)key[i];
		}
		
		int lenSrc = srcBytes.Length;
		
		int ix = startIndex;
		while (ix < lenSrc)
		{
			for (int j = 0; j < lenKey && ix < lenSrc; j++, ix++)
			{
				srcBytes[ix] = (byte) ((int)srcBytes[ix]^ (int)byteKey[j]);
				if ((ix&1)==0)
					byteKey[j] = (byte) ((byteKey[j]<<1) | (byteKey[j]>>7));
				else
					byteKey[j] = (byte) ((byteKey[j]>>1) | (byteKey[j]<<7));
			}
		}
		
		return srcBytes;
	}
	
	public static byte[] Decrypt(byte[] srcBytes, int startIndex, string key)
	{
		return Encrypt(srcBytes, startIndex, key);
	}
}
