using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Compresses save data with Deflate; the reader must know the uncompressed size.
/// </summary>
public static class CompressionHelper
{
    public static bool ZipCompress(byte[] input, out byte[] output)
    {
        try
        {
            using (var stream = new MemoryStream())
            {
                using (var deflate = new DeflateStream(stream, CompressionLevel.Optimal, true))
                {
                    deflate.Write(input, 0, input.Length);
                }
                output = stream.ToArray();
            }
            return true;
        }
        catch (Exception)
        {
            output = null;
            return false;
        }
    }

    /// <summary>
    /// Decompresses input from offset on into output, which has to be sized to the uncompressed
    /// length; false when the data does not fill it.
    /// </summary>
    public static bool ZipDecompress(byte[] input, ref byte[] output, int offset)
    {
        try
        {
            using (var stream = new MemoryStream(input, offset, input.Length - offset))
            using (var deflate = new DeflateStream(stream, CompressionMode.Decompress))
            {
                int total = 0;
                int read;
                while (total < output.Length && (read = deflate.Read(output, total, output.Length - total)) > 0)
                {
                    total += read;
                }
                return total == output.Length;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static byte[] CombineBytes(byte[] first, byte[] second)
    {
        var result = new byte[first.Length + second.Length];
        Buffer.BlockCopy(first, 0, result, 0, first.Length);
        Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
        return result;
    }
}
