/*
 * Declares string encryption and decryption, salted password hashing with verification against a
 * hash and salt, and an HMAC over a string.
 */
namespace Talromex.Services
{
    public interface IEncryptionService
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
        (string Hash, string Salt) HashPassword(string password);
        bool VerifyPassword(string password, string hash, string salt);
        string ComputeHmac(string data);
    }
}
