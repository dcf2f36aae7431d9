namespace Talromex.Utilities
{
    /// <summary>
    /// Helpers that replace .NET 5+ convenience APIs which are unavailable on .NET Framework 4.8.
    /// </summary>
    public static class CryptoCompat
    {
        public static string ToHexString(byte[] bytes)
        {
            var chars = new char[bytes.Length * 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                // High nibble first, in uppercase. For example, 0xAB becomes "AB", and an empty
                // array gives "".
                chars[i * 2] = "0123456789ABCDEF"[bytes[i] >> 4];
                chars[i * 2 + 1] = "0123456789ABCDEF"[bytes[i] & 0xF];
            }

            return new string(chars);
        }

        /// <summary>Constant-time comparison for security tokens (CWE-208).</summary>
        public static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            // A length mismatch returns at once, so only equal-length contents are compared in
            // constant time. Null arguments throw.
            if (a.Length != b.Length) return false;
            var diff = 0;
            // ORing every XOR avoids an early exit at the first differing byte.
            for (var i = 0; i < a.Length; i++) diff |= a[i] ^ b[i];
            return diff == 0;
        }
    }
}
