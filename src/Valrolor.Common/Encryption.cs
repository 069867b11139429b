namespace Valrolor.Common;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Valrolor.Common.Logging;

/// <summary>
/// Encryption and Decryption methods
/// </summary>
public static class Encryption
{
    #region Constants

    private const int BCRYPT_ALG_HANDLE_HMAC = 0x00000008;

    #endregion

    #region Imported Methods

    /// <summary>
    /// Opens an algorithm handle and configures it for the specified algorithm.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("bcrypt.dll", EntryPoint = "BCryptOpenAlgorithmProvider", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int BCryptOpenAlgorithmProvider(
        out nint phAlgorithm, //BCRYPT_ALG_HANDLE
        string pszAlgId,
        string? pszImplementation,
        int dwFlags);

    [System.Runtime.InteropServices.DllImport("bcrypt.dll", EntryPoint = "BCryptCloseAlgorithmProvider")]
    private static extern int BCryptCloseAlgorithmProvider(
        IntPtr hAlgorithm, //BCRYPT_ALG_HANDLE
        int dwFlags);

    [System.Runtime.InteropServices.DllImport("bcrypt.dll", EntryPoint = "BCryptDeriveKeyPBKDF2")]
    private static extern int BCryptDeriveKeyPBKDF2(
        nint hPrf, //BCRYPT_ALG_HANDLE
        byte[]? pbPassword,
        int cbPassword,
        byte[]? pbSalt,
        int cbSalt,
        ulong cIterations,
        byte[]? pbDerivedKey,
        int cbDerivedKey,
        int dwFlags);

    #endregion

    // Fixed 32-byte salt used for key derivation
    private static readonly byte[] FipsSalt = new byte[]
    {
            0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
            0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
    };

    #region Obsolete Methods

    /// <summary>
    /// Encrypt specified text
    /// </summary>
    /// <param name="clearText">Text to be encrypted</param>
    /// <param name="passphrase">Pass Phrase to be used for encryption</param>
    /// <returns>Encrypted text encoded in Base-64 format</returns>
    [Obsolete]
    public static string? Encrypt(string clearText, string passphrase)
    {
        try
        {
            // Step 1. Create Triple Des Service provider object and an MD5 hash object.
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            // Step 2. Set the cipher mode to ECB
            tdes.Key = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            // Step 3. Convert the clear text value to a byte array.
            byte[] dataToEncrypt = Encoding.UTF8.GetBytes(clearText);

            //Step 4. Create the encrypted string
            string encryptedString = Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length));

            // Step 5. Return a base64 encoded string of encrypted text
            return encryptedString;
        }
        catch (Exception ex)
        {
            Logger.AddError(new LogEntry(typeof(Encryption), "Exception occurred during encrypt", ex));
        }

        return null;
    }

    /// <summary>
    /// Decrypt specified text
    /// </summary>
    /// <param name="encryptedText">Text to be decrypted</param>
    /// <param name="passphrase">Pass Phrase to be used for decryption</param>
    /// <returns>Decrypted text</returns>
    [Obsolete]
    public static string? Decrypt(string encryptedText, string passphrase)
    {
        try
        {
            // Step 1. Create Triple Des Service provider object and an MD5 hash object.
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            // Step 2. Set the cipher mode to ECB
            tdes.Key = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            // Step 3. Convert the encrypted text string to a byte array.
            byte[] dataToDecrypt = Convert.FromBase64String(encryptedText);

            // Step 4. Create the decryptor
            var decryptor = tdes.CreateDecryptor();

            // Step 5. Return the decrypted text string
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length));
        }
        catch (Exception ex)
        {
            Logger.AddError(new LogEntry(typeof(Encryption), "Exception occurred during decrypt", ex));
        }

        return null;
    }

    #endregion

    #region Current Methods

    public static string EncryptFipsValid(string plaintext, string passphrase)
    {
        if (plaintext is null) throw new ArgumentNullException(nameof(plaintext));
        if (passphrase is null) throw new ArgumentNullException(nameof(passphrase));

        var key = DeriveKeyPbkdf2Sha256Cng(passphrase, FipsSalt,
                                           outputBytes: 48, iterations: 5000);
        var aesKey = new byte[32];
        var aesIv = new byte[16];
        Buffer.BlockCopy(key, 0, aesKey, 0, 32);
        Buffer.BlockCopy(key, 32, aesIv, 0, 16);

        using var aes = new AesCng { KeySize = 256, BlockSize = 128,
                                     Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7,
                                     Key = aesKey, IV = aesIv };
        using var ms = new MemoryStream();
        using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
        using (var sw = new StreamWriter(cs, Encoding.UTF8))
            sw.Write(plaintext);

        return Convert.ToBase64String(ms.ToArray());
    }
    public static string? DecryptFipsValid(string encryptedText, string passphrase)
    {
        if (encryptedText is null) throw new ArgumentNullException(nameof(encryptedText));
        if (passphrase is null) throw new ArgumentNullException(nameof(passphrase));

        try
        {
            var key = DeriveKeyPbkdf2Sha256Cng(passphrase, FipsSalt,
                                               outputBytes: 48, iterations: 5000);
            var aesKey = new byte[32];
            var aesIv = new byte[16];
            Buffer.BlockCopy(key, 0, aesKey, 0, 32);
            Buffer.BlockCopy(key, 32, aesIv, 0, 16);

            using var aes = new AesCng { KeySize = 256, BlockSize = 128,
                                         Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7,
                                         Key = aesKey, IV = aesIv };
            using var ms = new MemoryStream(Convert.FromBase64String(encryptedText));
            using var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read);
            using var sr = new StreamReader(cs, Encoding.UTF8);
            return sr.ReadToEnd();
        }
        catch
        {
            return null;
        }
    }
    private static byte[] DeriveKeyPbkdf2Sha256Cng(string password, byte[] salt, int outputBytes, int iterations)
    {
        var pass = Encoding.UTF8.GetBytes(password);
        var output = new byte[outputBytes];

        int status = BCryptOpenAlgorithmProvider(out var hAlg, "SHA256", null, BCRYPT_ALG_HANDLE_HMAC);
        if (status != 0) throw new CryptographicException($"BCryptOpenAlgorithmProvider failed: {status}");

        try
        {
            status = BCryptDeriveKeyPBKDF2(hAlg, pass, pass.Length, salt, salt.Length,
                                           (ulong)iterations, output, output.Length, 0);
            if (status != 0) throw new CryptographicException($"BCryptDeriveKeyPBKDF2 failed: {status}");
        }
        finally
        {
            BCryptCloseAlgorithmProvider(hAlg, 0);
        }

        return output;
    }
    #endregion
}
