/*
 * Encrypts and decrypts strings with AES-128 in CBC mode with PKCS7 padding, using one fixed key
 * and one fixed IV held as constants. Encrypt writes UTF-8 text through a CryptoStream and returns
 * Base64. Decrypt reverses both steps, so Decrypt(Encrypt(s)) returns s.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class AESCryption : MonoBehaviour
{
    /// <summary>
    /// Key and IV are the UTF-8 bytes of these strings, so each must encode to exactly 16 bytes to
    /// match the 128-bit key and block sizes.
    /// </summary>
    private const string AES_IV = "AES_IV_PLACEHOLD";
    private const string AES_Key = "AES_KEY_PLACEHLD";

    public static string Encrypt(string text)
    {
        using (var aes = new RijndaelManaged())
        {
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.IV = Encoding.UTF8.GetBytes(AES_IV);
            aes.Key = Encoding.UTF8.GetBytes(AES_Key);

            var encrypter = aes.CreateEncryptor(aes.Key, aes.IV);

            byte[] encrypted;
            using (var mem = new MemoryStream())
            {
                using (var stream = new CryptoStream(mem, encrypter, CryptoStreamMode.Write))
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(text);
                    }
                    // The array is read only after the writer is disposed, because disposing it
                    // closes the CryptoStream and flushes the final padded block. An empty input
                    // still yields one 16-byte block, which is 24 Base64 characters.
                    encrypted = mem.ToArray();
                }
            }

            return System.Convert.ToBase64String(encrypted);
        }
    }
    public static string Decrypt(string cipher)
    {
        using (var aes = new RijndaelManaged())
        {
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.IV = Encoding.UTF8.GetBytes(AES_IV);
            aes.Key = Encoding.UTF8.GetBytes(AES_Key);

            var decrypter = aes.CreateDecryptor(aes.Key, aes.IV);

            var plain = string.Empty;
            // Malformed Base64 throws here; a wrong key or damaged data fails at padding removal
            // while reading.
            using (var mem = new MemoryStream(System.Convert.FromBase64String(cipher)))
            {
                using (var stream = new CryptoStream(mem, decrypter, CryptoStreamMode.Read))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        plain = reader.ReadToEnd();
                    }
                }
            }

            return plain;
        }
    }
}
