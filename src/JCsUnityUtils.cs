using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Small helpers: time formatting for the HUD and menus, and the cipher that keeps the stored login
/// out of the preferences file as plain text.
/// </summary>
public static class JCsUnityUtils {
    // AES-256 key for the stored login data (derived from this phrase).
    private const string StoredDataPassphrase = "JCs stored login data - key 1";

    /// <summary>
    /// Minutes, seconds and hundredths, e.g. 83.456 -> "01:23.45"; from one hour on, with hours
    /// ("1:02:03.00").
    /// </summary>
    public static string FormatFloatTime(float time) {
        return FormatFloatTime(time, Math.Abs(time) >= 3600f, true);
    }

    /// <summary>
    /// Formats seconds with hundredths (cut, not rounded). showHours gives "h:mm:ss.ff", showMinutes
    /// "mm:ss.ff" (minutes may go beyond 59), neither only seconds ("2.50").
    /// </summary>
    public static string FormatFloatTime(float time, bool showHours, bool showMinutes) {
        string sign = time < 0 ? "-" : "";
        long hundredths = (long)(Math.Abs(time) * 100.0);
        long seconds = hundredths / 100;
        long fraction = hundredths % 100;
        if (showHours) {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}:{3:00}.{4:00}",
                sign, seconds / 3600, (seconds / 60) % 60, seconds % 60, fraction);
        }
        if (showMinutes) {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}.{3:00}",
                sign, seconds / 60, seconds % 60, fraction);
        }
        return string.Format(CultureInfo.InvariantCulture, "{0}{1}.{2:00}", sign, seconds, fraction);
    }

    /// <summary>
    /// AES encryption with the key in this class; the result is base64 of a fresh IV followed by the
    /// cipher text. An empty text stays empty.
    /// </summary>
    public static string Encrypt(string plainText) {
        if (string.IsNullOrEmpty(plainText)) {
            return "";
        }
        using (Aes aes = CreateAes()) {
            aes.GenerateIV();
            using (ICryptoTransform encryptor = aes.CreateEncryptor()) {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }
    }

    /// <summary>
    /// Reverses Encrypt. Throws (FormatException, CryptographicException) on text that Encrypt did
    /// not make; callers catch it.
    /// </summary>
    public static string Decrypt(string encryptedText) {
        if (string.IsNullOrEmpty(encryptedText)) {
            return "";
        }
        byte[] data = Convert.FromBase64String(encryptedText);
        using (Aes aes = CreateAes()) {
            int ivLength = aes.BlockSize / 8;
            if (data.Length <= ivLength) {
                throw new CryptographicException("Stored data too short");
            }
            byte[] iv = new byte[ivLength];
            Buffer.BlockCopy(data, 0, iv, 0, ivLength);
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor()) {
                byte[] plain = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }

    private static Aes CreateAes() {
        Aes aes = Aes.Create();
        using (SHA256 sha = SHA256.Create()) {
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(StoredDataPassphrase));
        }
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        return aes;
    }
}
