/*
 * Encrypts a password with AES and returns Base64 text, and Decrypt reverses the steps. Both
 * methods derive the AES key and IV from the passphrase and the same fixed salt, so Decrypt
 * recovers the text only with the passphrase that Encrypt used.
 */
namespace Valrolor.Common
{
    using System.Security.Cryptography;
    using System.Text;

    public static class PasswordService
    {
        public static string Decrypt(string key, string encryptedPassword)
        {
            // Any failure, such as input that is not Base64 or does not decrypt to valid padding,
            // returns null instead of throwing.
            try
            {
                using (Aes aes = Aes.Create())
                {
                    Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
                    // The key bytes come first from the derive stream and the IV bytes next, in
                    // the same order as in Encrypt. With the default 256-bit key and 128-bit
                    // block, that is 32 bytes, then 16.
                    aes.Key = bytes.GetBytes(aes.KeySize / 8);
                    aes.IV = bytes.GetBytes(aes.BlockSize / 8);
                    ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(encryptedPassword)))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read))
                        {
                            using (StreamReader reader = new StreamReader(cryptoStream))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public static string Encrypt(string key, string password)
        {
            using (Aes aes = Aes.Create())
            {
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
                aes.Key = bytes.GetBytes(aes.KeySize / 8);
                aes.IV = bytes.GetBytes(aes.BlockSize / 8);
                ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(cryptoStream))
                        {
                            writer.Write(password);
                        }
                        // This runs after the writer's disposal has flushed the final padded
                        // block. ToArray still works on the closed memory stream.
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
        }
    }
}
