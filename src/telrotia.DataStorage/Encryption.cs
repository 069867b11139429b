using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace telrotia.DataStorage
{
    internal static class Encryption
    {
        #region Legacy method (FIPS violating)
        /// <summary>
        /// Encrypts a text.
        /// </summary>
        /// <param name="clearText">Text to be encrypted.</param>
        /// <param name="passphrase">Passphrase for encryption.</param>
        /// <returns>Encrypted text.</returns>
        /// <exception cref="Exception">As some runtime exception occurs, a new exception containing this runtime exception is thrown.</exception>
        [Obsolete]
        public static string Encrypt(string clearText, string passphrase)
        {
            try
            {
#pragma warning disable SYSLIB0021 // Legacy method only for old data
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider des3 = new TripleDESCryptoServiceProvider();
                des3.Key = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(passphrase));
#pragma warning restore SYSLIB0021
                des3.Mode = CipherMode.ECB;
                des3.Padding = PaddingMode.PKCS7;
                byte[] bytesToCrypt = UTF8Encoding.UTF8.GetBytes(clearText);
                return Convert.ToBase64String(des3.CreateEncryptor().TransformFinalBlock(bytesToCrypt, 0, bytesToCrypt.Length));
            }
            catch (Exception ex)
            {
                throw new Exception("Exception occurred during encryption of ", ex);
            }
        }

        /// <summary>
        /// Decrypts an encrypted text.
        /// </summary>
        /// <param name="encryptedText">Text to be decrypted.</param>
        /// <param name="passphrase">Passphrase for decryption.</param>
        /// <returns>Decrypted text.</returns>
        /// <exception cref="Exception">As some runtime exception occurs, a new exception containing this runtime exception is thrown.</exception>
        [Obsolete]
        public static string Decrypt(string encryptedText, string passphrase)
        {
            try
            {
#pragma warning disable SYSLIB0021 // Legacy method only for old data
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider des3 = new TripleDESCryptoServiceProvider();
                des3.Key = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(passphrase));
#pragma warning restore SYSLIB0021
                des3.Mode = CipherMode.ECB;
                des3.Padding = PaddingMode.PKCS7;
                byte[] bytesToDecrypt = Convert.FromBase64String(encryptedText);
                ICryptoTransform cTransform = des3.CreateDecryptor();
                return UTF8Encoding.UTF8.GetString(cTransform.TransformFinalBlock(bytesToDecrypt, 0, bytesToDecrypt.Length));
            }
            catch (Exception ex)
            {
                throw new Exception("Exception occurred during decrypt", ex);
            }
        }
        #endregion

        #region FIPS-compliant method (.NET 8)
        /// <summary>
        /// Encrypts plaintext using AES-256 in CBC mode.
        /// Key and IV are derived from the passphrase using PBKDF2 (SHA-256, 5000 iterations) via Windows CNG bcrypt.dll.
        /// The ciphertext is Base64-encoded.
        /// </summary>
        /// <param name="plaintext">Text to encrypt.</param>
        /// <param name="passphrase">Passphrase used to derive the encryption key and IV.</param>
        /// <returns>Base64-encoded ciphertext.</returns>
        public static string EncryptFipsValid(string plaintext, string passphrase)
        {
            if (plaintext == null)
            {
                throw new ArgumentNullException(nameof(plaintext));
            }
            if (passphrase == null)
            {
                throw new ArgumentNullException(nameof(passphrase));
            }

            byte[] derived = DeriveKeyPbkdf2Sha256Cng(passphrase, FipsSalt, outputBytes: 48, iterations: Pbkdf2Iterations);
            byte[] key = new byte[32], iv = new byte[16];
            Buffer.BlockCopy(derived, 0, key, 0, 32);
            Buffer.BlockCopy(derived, 32, iv, 0, 16);

            using Aes aes = new AesCng();
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;

            using MemoryStream ms = new MemoryStream();
            using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
            using (StreamWriter sw = new StreamWriter(cs, Encoding.UTF8))
            {
                sw.Write(plaintext);
            }

            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Decrypts AES-256-CBC ciphertext created by <see cref="EncryptFipsValid(string,string)"/>.
        /// Key and IV are derived from the passphrase using PBKDF2 (SHA-256, 5000 iterations) via Windows CNG bcrypt.dll.
        /// </summary>
        /// <param name="encryptedText">Base64-encoded ciphertext.</param>
        /// <param name="passphrase">Passphrase used to derive the encryption key and IV.</param>
        /// <returns>Decrypted plaintext, or null if decryption fails.</returns>
        public static string DecryptFipsValid(string encryptedText, string passphrase)
        {
            if (encryptedText == null)
            {
                throw new ArgumentNullException(nameof(encryptedText));
            }
            if (passphrase == null)
            {
                throw new ArgumentNullException(nameof(passphrase));
            }

            try
            {
                byte[] derived = DeriveKeyPbkdf2Sha256Cng(passphrase, FipsSalt, outputBytes: 48, iterations: Pbkdf2Iterations);
                byte[] key = new byte[32], iv = new byte[16];
                Buffer.BlockCopy(derived, 0, key, 0, 32);
                Buffer.BlockCopy(derived, 32, iv, 0, 16);

                using Aes aes = new AesCng();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;

                using MemoryStream ms = new MemoryStream(Convert.FromBase64String(encryptedText));
                using CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read);
                using StreamReader sr = new StreamReader(cs, Encoding.UTF8);
                return sr.ReadToEnd();
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Derives a key using PBKDF2 (SHA-256 as HMAC algorithm) via Windows CNG <c>bcrypt.dll</c>.
        /// </summary>
        /// <param name="password">The password (the passphrase of Encrypt/Decrypt).</param>
        /// <param name="salt">The salt.</param>
        /// <param name="outputBytes">Number of output bytes (e.g., 48 for AES-256-CBC: key 32 + IV 16).</param>
        /// <param name="iterations">PBKDF2 iteration count.</param>
        /// <returns>Derived bytes (length = outputBytes).</returns>
        /// <exception cref="CryptographicException">On CNG errors.</exception>
        private static byte[] DeriveKeyPbkdf2Sha256Cng(string password, byte[] salt, int outputBytes, int iterations)
        {
            // Password (UTF-8)
            byte[] pwd = Encoding.UTF8.GetBytes(password);
            byte[] output = new byte[outputBytes];

            // Open the SHA-256 algorithm provider with HMAC flag
            IntPtr hAlg;
            int status = BCryptOpenAlgorithmProvider(out hAlg, "SHA256", null, BCRYPT_ALG_HANDLE_HMAC);
            if (status != 0)
                throw new CryptographicException($"BCryptOpenAlgorithmProvider failed: {status}");

            try
            {
                status = BCryptDeriveKeyPBKDF2(
                    hAlg,
                    pwd, pwd.Length,
                    salt, salt.Length,
                    (ulong)iterations,
                    output, output.Length,
                    0);
                if (status != 0)
                    throw new CryptographicException($"BCryptDeriveKeyPBKDF2 failed: {status}");
            }
            finally
            {
                BCryptCloseAlgorithmProvider(hAlg, 0);
            }

            return output;
        }

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptOpenAlgorithmProvider(out IntPtr phAlgorithm, string pszAlgId, string pszImplementation, int dwFlags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptCloseAlgorithmProvider(IntPtr hAlgorithm, int dwFlags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptDeriveKeyPBKDF2(
            IntPtr hPrf,
            byte[] pbPassword, int cbPassword,
            byte[] pbSalt, int cbSalt,
            ulong cIterations,
            byte[] pbDerivedKey, int cbDerivedKey,
            int dwFlags);

        /// <summary>Flag: HMAC algorithm handle (required for PBKDF2).</summary>
        private const int BCRYPT_ALG_HANDLE_HMAC = 0x00000008;

        /// <summary>PBKDF2 iteration count.</summary>
        private const int Pbkdf2Iterations = 5000;

        /// <summary>Fixed salt for FIPS-compliant PBKDF2 (32 bytes, placeholder values).</summary>
        private static readonly byte[] FipsSalt = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
        #endregion
    }
}
