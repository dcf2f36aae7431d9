/*
 * Provides reversible AES encryption, salted password hashing and keyed HMAC tags to the other
 * services. The AES and HMAC keys are derived once, in static initializers, from fixed seeds and a
 * fixed salt. Every instance and every run therefore gets the same keys and can read what an
 * earlier run wrote. Encrypt and Decrypt share one layout: the IV followed by the ciphertext, in a
 * single Base64 string.
 */
namespace Talromex.Services;

/// <summary>
/// AES-256 encryption for stored license keys, Rfc2898 (SHA-256) password
/// hashing, and HMAC-SHA256 integrity.
/// </summary>
public sealed class EncryptionService : IEncryptionService
{
    private static readonly byte[] AesKey        = DeriveKey("YOUR-AES-KEY-SEED",  32);
    private static readonly byte[] HmacKey       = DeriveKey("YOUR-HMAC-KEY-SEED", 32);

    public string Encrypt(string plainText)
    {
        using var aes = System.Security.Cryptography.Aes.Create();
        aes.Key = AesKey;
        // A fresh random IV on each call means encrypting the same text twice gives different
        // Base64, so callers must compare decrypted text, never cipher strings.
        aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        var plainBytes   = System.Text.Encoding.UTF8.GetBytes(plainText);
        var encryptedBuf = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        var combined = new byte[aes.IV.Length + encryptedBuf.Length];
        System.Buffer.BlockCopy(aes.IV,      0, combined, 0,           aes.IV.Length);
        System.Buffer.BlockCopy(encryptedBuf, 0, combined, aes.IV.Length, encryptedBuf.Length);

        return Convert.ToBase64String(combined);
    }

    public string Decrypt(string cipherText)
    {
        var combined = Convert.FromBase64String(cipherText);
        using var aes = System.Security.Cryptography.Aes.Create();
        aes.Key = AesKey;

        // BlockSize is 128 bits for AES, so the first 16 bytes are the IV; input that is too
        // short, is bad Base64 or has bad padding throws, and callers catch that.
        var iv          = new byte[aes.BlockSize / 8];
        var encryptedBuf = new byte[combined.Length - iv.Length];
        System.Buffer.BlockCopy(combined, 0, iv,          0, iv.Length);
        System.Buffer.BlockCopy(combined, iv.Length, encryptedBuf, 0, encryptedBuf.Length);
        aes.IV = iv;

        using var decryptor = aes.CreateDecryptor();
        var plainBuf = decryptor.TransformFinalBlock(encryptedBuf, 0, encryptedBuf.Length);
        return System.Text.Encoding.UTF8.GetString(plainBuf);
    }

    public (string Hash, string Salt) HashPassword(string password)
    {
        // A new 16-byte salt on each call makes two equal passwords store different hashes, so
        // VerifyPassword needs the salt returned here.
        var saltBytes = new byte[16];
        using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            rng.GetBytes(saltBytes);

        var hashBytes = DeriveBytes(password, saltBytes);
        return (Convert.ToBase64String(hashBytes), Convert.ToBase64String(saltBytes));
    }

    public bool VerifyPassword(string password, string hash, string salt)
    {
        var saltBytes  = Convert.FromBase64String(salt);
        var expected   = Convert.FromBase64String(hash);
        var computed   = DeriveBytes(password, saltBytes);
        return Utilities.CryptoCompat.FixedTimeEquals(computed, expected);
    }

    public string ComputeHmac(string data)
    {
        using var hmac = new System.Security.Cryptography.HMACSHA256(HmacKey);
        var hash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
        return Utilities.CryptoCompat.ToHexString(hash);
    }

    /// <summary>
    /// Changing the seed, salt, iteration count or size changes the keys, and every stored cipher
    /// and HMAC then fails to verify.
    /// </summary>
    private static byte[] DeriveKey(string seed, int size)
    {
        using var kdf = new System.Security.Cryptography.Rfc2898DeriveBytes(
            seed,
            System.Text.Encoding.UTF8.GetBytes("YOUR-KEY-SALT"),
            10000,
            System.Security.Cryptography.HashAlgorithmName.SHA256);
        return kdf.GetBytes(size);
    }

    /// <summary>
    /// PBKDF2 with SHA-256, 100,000 iterations and 32 bytes of output; HashPassword and
    /// VerifyPassword both go through here, so stored hashes keep matching only while these
    /// parameters stay the same.
    /// </summary>
    private static byte[] DeriveBytes(string password, byte[] salt)
    {
        using var kdf = new System.Security.Cryptography.Rfc2898DeriveBytes(
            password,
            salt,
            100000,
            System.Security.Cryptography.HashAlgorithmName.SHA256);
        return kdf.GetBytes(32);
    }
}
