using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Dratanor.ConnectionManager.LocalStorage.Persistence.Security
{
    /// <summary>
    /// Password based encrypt-then-MAC: AES-256-CBC under a PBKDF2 key, then HMAC-SHA256 over
    /// payload, salts, IV and cipher text. Layout: [payload][crypt salt][auth salt][IV][cipher][tag].
    /// The feeble variant (PBKDF2-SHA1, fewer rounds) reads the old CMEF files.
    /// </summary>
    internal static class AesThenHmac
    {
        private const int SaltSize = 8;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int TagSize = 32;
        private const int Iterations = 10000;
        private const int FeebleIterations = 1000;

        public static string SimpleEncryptWithPassword(string secretMessage, SecureString password, byte[] nonSecretPayload)
        {
            var cipher = SimpleEncryptWithPassword(Encoding.UTF8.GetBytes(secretMessage), password, nonSecretPayload, false);
            return Convert.ToBase64String(cipher);
        }

        public static string SimpleDecryptWithPassword(string encryptedMessage, SecureString password, bool feeble)
        {
            var plain = SimpleDecryptWithPassword(Convert.FromBase64String(encryptedMessage), password, feeble);
            return plain == null ? null : Encoding.UTF8.GetString(plain);
        }

        public static byte[] SimpleEncryptWithPassword(byte[] secretMessage, SecureString password, byte[] nonSecretPayload, bool feeble)
        {
            nonSecretPayload ??= Array.Empty<byte>();
            var cryptSalt = RandomNumberGenerator.GetBytes(SaltSize);
            var authSalt = RandomNumberGenerator.GetBytes(SaltSize);
            var cryptKey = DeriveKey(password, cryptSalt, feeble);
            var authKey = DeriveKey(password, authSalt, feeble);
            try
            {
                using var aes = Aes.Create();
                aes.Key = cryptKey;
                aes.GenerateIV();
                var cipherText = aes.EncryptCbc(secretMessage, aes.IV);

                var result = new byte[nonSecretPayload.Length + 2 * SaltSize + IvSize + cipherText.Length + TagSize];
                var offset = 0;
                foreach (var part in new[] { nonSecretPayload, cryptSalt, authSalt, aes.IV, cipherText })
                {
                    Buffer.BlockCopy(part, 0, result, offset, part.Length);
                    offset += part.Length;
                }

                var tag = HMACSHA256.HashData(authKey, result.AsSpan(0, offset));
                Buffer.BlockCopy(tag, 0, result, offset, TagSize);
                return result;
            }
            finally
            {
                Array.Clear(cryptKey);
                Array.Clear(authKey);
            }
        }

        public static byte[] SimpleDecryptWithPassword(byte[] encryptedMessage, SecureString password, bool feeble, int nonSecretPayloadLength = 0)
        {
            var headerSize = nonSecretPayloadLength + 2 * SaltSize + IvSize;
            if (encryptedMessage == null || encryptedMessage.Length < headerSize + IvSize + TagSize)
            {
                return null;
            }

            var cryptSalt = encryptedMessage.AsSpan(nonSecretPayloadLength, SaltSize).ToArray();
            var authSalt = encryptedMessage.AsSpan(nonSecretPayloadLength + SaltSize, SaltSize).ToArray();
            var cryptKey = DeriveKey(password, cryptSalt, feeble);
            var authKey = DeriveKey(password, authSalt, feeble);
            try
            {
                var signedLength = encryptedMessage.Length - TagSize;
                var expectedTag = HMACSHA256.HashData(authKey, encryptedMessage.AsSpan(0, signedLength));
                if (!CryptographicOperations.FixedTimeEquals(expectedTag, encryptedMessage.AsSpan(signedLength, TagSize)))
                {
                    return null;
                }

                using var aes = Aes.Create();
                aes.Key = cryptKey;
                var iv = encryptedMessage.AsSpan(headerSize - IvSize, IvSize);
                return aes.DecryptCbc(encryptedMessage.AsSpan(headerSize, signedLength - headerSize), iv);
            }
            finally
            {
                Array.Clear(cryptKey);
                Array.Clear(authKey);
            }
        }

        private static byte[] DeriveKey(SecureString password, byte[] salt, bool feeble)
        {
            if (password == null || password.Length == 0)
            {
                throw new ArgumentException(nameof(password));
            }

            var passwordBytes = new byte[Encoding.UTF8.GetMaxByteCount(password.Length)];
            var chars = new char[password.Length];
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                Marshal.Copy(pointer, chars, 0, chars.Length);
                var count = Encoding.UTF8.GetBytes(chars, 0, chars.Length, passwordBytes, 0);
                return Rfc2898DeriveBytes.Pbkdf2(passwordBytes.AsSpan(0, count), salt,
                    feeble ? FeebleIterations : Iterations,
                    feeble ? HashAlgorithmName.SHA1 : HashAlgorithmName.SHA256, KeySize);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                Array.Clear(chars);
                Array.Clear(passwordBytes);
            }
        }
    }
}
