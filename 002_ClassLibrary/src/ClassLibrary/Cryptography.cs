/*
 * Encrypts and decrypts text with AES, using the same key on every call, derived with PBKDF2
 * (10,000 iterations) from a fixed phrase and salt. Encryption writes a new random IV before the
 * cipher text and Base64-encodes both; decryption takes the IV back from the front.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ClassLibrary
{
    /// <summary>
    /// Encrypts the settings fields stored in Setting.json (AES, a random IV before the cipher text,
    /// Base64). Empty text stays empty on decryption.
    /// </summary>
    public static class Cryptography
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Ralvarex Integration Setting");
        private const string Phrase = "Ralvarex Integration Service";

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            // Every value written earlier depends on this phrase, salt and iteration count;
            // changing any of them leaves stored settings undecryptable.
            using (var key = new Rfc2898DeriveBytes(Phrase, Salt, 10000))
            {
                aes.Key = key.GetBytes(32);
            }
            return aes;
        }

        public static string EncryptPlainTextToCipherText(string PlainText)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Null is treated as empty text, so it later decrypts to "".
                        byte[] plain = Encoding.UTF8.GetBytes(PlainText ?? "");
                        crypto.Write(plain, 0, plain.Length);
                    }
                    // The CryptoStream is disposed first, which writes the final padded block into
                    // the stream.
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        public static string DecryptCipherTextToPlainText(string CipherText)
        {
            if (string.IsNullOrEmpty(CipherText))
                return "";
            byte[] data = Convert.FromBase64String(CipherText);
            using (var aes = CreateAes())
            {
                // AES has a 128-bit block, so the IV is the first 16 bytes; shorter input makes
                // Array.Copy throw.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var crypto = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
