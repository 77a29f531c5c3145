/*
 * Encrypts and decrypts byte arrays with AES, using a key and IV derived from a passphrase by
 * Rfc2898DeriveBytes. Encrypt outputs a random 32-byte salt followed by the ciphertext. Decrypt
 * splits that salt off, derives the same key and IV, and streams out the plaintext. Both throw on
 * a null or empty key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

public class SimpleObfuscator
{
    private static readonly int _saltSize = 32;

    public static byte[] Encrypt(byte[] srcBytes, string key)
    {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException("key");

        // Passing a size makes a fresh random salt, so encrypting the same input twice gives
        // different output.
        var keyGenerator = new Rfc2898DeriveBytes(key, _saltSize);
        var salt = keyGenerator.Salt;
        // Key and IV are consecutive derived bytes, 32 and then 16, and Decrypt must request them
        // in the same order.
        var cypherKey = keyGenerator.GetBytes(32);
        var cypherIV = keyGenerator.GetBytes(16);

        using (var aes = new AesManaged())
        {
            using (var encryptor = aes.CreateEncryptor(cypherKey, cypherIV))
            {
                using (var memoryStreamEncrypted = new MemoryStream())
                {
                    using (var cryptoStreamEncrypt = new CryptoStream(memoryStreamEncrypted, encryptor, CryptoStreamMode.Write))
                    {
                        // A null source encrypts as empty input and yields a single padding block.
                        if (srcBytes != null)
                            cryptoStreamEncrypt.Write(srcBytes, 0, srcBytes.Length);
                    }

                    var encryptedBytes = memoryStreamEncrypted.ToArray();

                    // Growing the salt array and copying at offset _saltSize works because the
                    // salt is exactly _saltSize bytes long, which gives salt followed by
                    // ciphertext.
                    Array.Resize(ref salt, salt.Length + encryptedBytes.Length);
                    Array.Copy(encryptedBytes, 0, salt, _saltSize, encryptedBytes.Length);

                    return salt;
                }
            }
        }
    }

    public static byte[] Decrypt(byte[] allTheBytes, string key)
    {

        if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException("key");

        // The first 32 bytes are the salt written by Encrypt, and the rest is ciphertext.
        var salt = allTheBytes.Take(_saltSize).ToArray();
        var actualCypher = allTheBytes.Skip(_saltSize).Take(allTheBytes.Length - _saltSize).ToArray();

        var keyGenerator = new Rfc2898DeriveBytes(key, salt);
        var cypherKey = keyGenerator.GetBytes(32);
        var cypherIV = keyGenerator.GetBytes(16);

        using (var aes = new AesManaged())
        using (var decryptor = aes.CreateDecryptor(cypherKey, cypherIV))
        using (var memoryStreamDecrypted = new MemoryStream(actualCypher))
        using (var cryptoStreamDecrypt = new CryptoStream(memoryStreamDecrypted, decryptor, CryptoStreamMode.Read))
        {
            // Reads in 16 KB chunks until the crypto stream returns no more bytes.
            var tempBuffer = new byte[0x4000];
            using (var memoryStream = new MemoryStream())
            {
                int bytesRead;
                while ((bytesRead = cryptoStreamDecrypt.Read(tempBuffer, 0, tempBuffer.Length)) > 0)
                {
                    memoryStream.Write(tempBuffer, 0, bytesRead);
                }
                return memoryStream.ToArray();
            }
        }
    }
}
