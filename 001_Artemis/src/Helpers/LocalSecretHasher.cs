/*
 * Hashes local secrets with PBKDF2-SHA256 and a new random 16-byte salt for each call, and checks
 * a secret against a stored string. Hash writes its iteration count into the string. Verify reads
 * the count from the string rather than from Iterations, so strings made with another count still
 * verify.
 */
using System.Security.Cryptography;

namespace Artemis.Helpers
{
    /// <summary>
    /// Salted PBKDF2 hashes of local passwords and PINs, stored as "iterations.salt.hash".
    /// </summary>
    public static class LocalSecretHasher
    {
        private const int Iterations = 100_000;

        public static string Hash(string secret)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(secret, salt, Iterations, HashAlgorithmName.SHA256, 32);
            return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(hash)}";
        }

        public static bool Verify(string secret, string stored)
        {
            var parts = stored?.Split('.');
            // A null secret, a string without exactly three dot-separated parts, or a count that
            // is not a number gives false; bad Base64 throws a FormatException.
            if (secret == null || parts is not { Length: 3 } || !int.TryParse(parts[0], out int iterations))
                return false;
            byte[] expected = Convert.FromBase64String(parts[2]);
            byte[] actual = Rfc2898DeriveBytes.Pbkdf2(secret, Convert.FromBase64String(parts[1]), iterations, HashAlgorithmName.SHA256, expected.Length);
            // Takes the same time wherever the bytes first differ.
            return CryptographicOperations.FixedTimeEquals(actual, expected);
        }
    }
}
