using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace DORNEFEN.Core.Helpers
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding, using the static Key and Vector. The output is Base64.
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// Any exception is caught and yields an empty string, so callers cannot tell a failure
        /// from an empty result. A null plainText ends up here too.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            string encrypted = "";
            try
            {
                // Create an Aes object 
                // with the specified key and Vector. 
                byte[] clearBytes = Encoding.UTF8.GetBytes(plainText);
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Mode = CipherMode.CBC; // Optional: Set the cipher mode
                    aesAlg.Padding = PaddingMode.PKCS7; // Optional: Set the padding mode
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(Key, Vector);
                    // Create the streams used for encryption. 
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(clearBytes, 0, clearBytes.Length);
                            // FlushFinalBlock writes the padded last block. Reading msEncrypt
                            // before this call would miss that block.
                            csEncrypt.FlushFinalBlock();

                            // Return the encrypted bytes from the memory stream.
                            byte[] bytesEncrypt = msEncrypt.ToArray();
                            msEncrypt.Flush();
                            csEncrypt.Flush();
                            encrypted = Convert.ToBase64String(bytesEncrypt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Return the encrypted bytes from the memory stream. 
            return encrypted;
        }

        /// <summary>
        /// Null or empty input returns "" without decrypting. Invalid Base64, bad padding or any
        /// other exception also returns "".
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            // Check arguments. 
            if (string.IsNullOrEmpty(cipherText))
            {
                return "";
            };
            string plain = "";
            try
            {
                // Create an Aes object 
                // with the specified key and Vector. 
                byte[] encText = Convert.FromBase64String(cipherText);
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Mode = CipherMode.CBC; // Optional: Set the cipher mode
                    aesAlg.Padding = PaddingMode.PKCS7; // Optional: Set the padding mode
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(Key, Vector);
                    // Create the streams used for decryption. 
                    using (MemoryStream msDecrypt = new MemoryStream(encText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // Read the decrypted bytes from the decrypting stream 
                            // and place them in a string.
                            byte[] bytes = new byte[encText.Length];
                            // Read may return fewer bytes than requested. The loop keeps reading
                            // until it returns 0, and counter accumulates the total.
                            int read = csDecrypt.Read(bytes, 0, bytes.Length);
                            int counter = 0;
                            while (read > 0)
                            {
                                counter += read;
                                read = csDecrypt.Read(bytes, counter, bytes.Length - counter);
                            }
                            msDecrypt.Flush();
                            csDecrypt.Flush();

                            // Only the first counter bytes are decoded. The rest of the buffer is
                            // unused.
                            plain = Encoding.UTF8.GetString(bytes, 0, counter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return plain;
        }

        /// <summary>
        /// Returns 64 uppercase hex characters. Encoding.ASCII turns every non-ASCII character into
        /// '?' before hashing.
        /// </summary>
        public static string HashSHA256(string value)
        {
            var sha256 = SHA256.Create();
            var inputBytes = System.Text.Encoding.ASCII.GetBytes(value);
            var hash = sha256.ComputeHash(inputBytes);
            var sb = new System.Text.StringBuilder();
            for (var i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Must stay 16 and 32 bytes long. The IV size matches the AES block, and a 32-byte key
        /// selects AES-256.
        /// </summary>
        private static byte[] Vector = new byte[16];
        private static byte[] Key = new byte[32];
    }

}
