/*
 * Encrypts and authenticates text with fixed-size keys, using a fresh IV on each call.
 * SimpleEncrypt writes the payload, IV and cipher text to one buffer, signs that buffer and
 * appends the tag. SimpleDecrypt splits the buffer with the payload length the caller gives,
 * checks the tag first and only then decrypts. Every failure in decryption returns null, while bad
 * keys throw in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Authenticated encryption of the app's data files: AES-256-CBC, then HMAC-SHA256 over
    /// everything before the tag. Text in, Base64 text out, laid out as
    /// [non-secret payload][IV 16][cipher text][tag 32].
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// 32 bytes is the AES-256 key size and also the required size of the HMAC key.
        /// </summary>
        private const int KeyBytes = 32;
        /// <summary>
        /// The AES block size, which is also the IV length.
        /// </summary>
        private const int BlockBytes = 16;
        private const int TagBytes = 32;

        /// <summary>
        /// Encrypts _secretMessage with _cryptKey and signs it with _authKey; _nonSecretPayload
        /// is stored in clear in front and signed too.
        /// </summary>
        public static string SimpleEncrypt(string _secretMessage, byte[] _cryptKey, byte[] _authKey, byte[] _nonSecretPayload = null)
        {
            if (_secretMessage == null)
                throw new ArgumentNullException(nameof(_secretMessage));
            CheckKeys(_cryptKey, _authKey);
            // A null payload counts as empty, so the buffer then starts with the IV.
            byte[] payload = _nonSecretPayload ?? new byte[0];

            byte[] cipherText;
            byte[] iv;
            using (Aes aes = Aes.Create())
            {
                aes.Key = _cryptKey;
                // A new random IV each call means the same text encrypts to a different result
                // every time.
                aes.GenerateIV();
                iv = aes.IV;
                // PKCS7 always pads up to whole blocks, so 20 bytes of UTF-8 become 32 bytes of
                // cipher text and exactly 16 bytes become 32.
                cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(_secretMessage), iv, PaddingMode.PKCS7);
            }

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(payload, 0, payload.Length);
                stream.Write(iv, 0, iv.Length);
                stream.Write(cipherText, 0, cipherText.Length);
                // The tag covers the payload, IV and cipher text, and is computed before it is
                // written so that it doesn't sign itself.
                byte[] tag = HMACSHA256.HashData(_authKey, stream.ToArray());
                stream.Write(tag, 0, tag.Length);
                // Without a payload, a 20-byte message gives 16 + 32 + 32 = 80 bytes, which is 108
                // Base64 characters.
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Checks the tag and decrypts; returns null when the text is not Base64, too short,
        /// tampered with or made with other keys.
        /// </summary>
        public static string SimpleDecrypt(string _encryptedMessage, byte[] _cryptKey, byte[] _authKey, int _nonSecretPayloadLength)
        {
            // Keys are checked before the text, so a wrong-sized key throws even when the text is
            // empty.
            CheckKeys(_cryptKey, _authKey);
            if (string.IsNullOrEmpty(_encryptedMessage))
                return null;

            byte[] message;
            try
            {
                message = Convert.FromBase64String(_encryptedMessage);
            }
            catch (FormatException)
            {
                return null;
            }

            int signedLength = message.Length - TagBytes;
            int cipherStart = _nonSecretPayloadLength + BlockBytes;
            // At least one cipher block is required, so with no payload anything under 16 + 16 +
            // 32 = 64 bytes returns null. A message shorter than the tag makes signedLength
            // negative and also fails here.
            if (signedLength - cipherStart < BlockBytes)
                return null;

            byte[] tag = HMACSHA256.HashData(_authKey, new ReadOnlySpan<byte>(message, 0, signedLength));
            // FixedTimeEquals takes the same time wherever the bytes differ, and AES never runs on
            // data whose tag doesn't match.
            if (!CryptographicOperations.FixedTimeEquals(tag, new ReadOnlySpan<byte>(message, signedLength, TagBytes)))
                return null;

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = _cryptKey;
                    // The IV sits right after the clear payload, at offset
                    // _nonSecretPayloadLength.
                    byte[] iv = new ReadOnlySpan<byte>(message, _nonSecretPayloadLength, BlockBytes).ToArray();
                    byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(message, cipherStart, signedLength - cipherStart), iv, PaddingMode.PKCS7);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (CryptographicException)
            {
                // A failure inside AES, such as padding that doesn't decode, ends in null like the
                // other failures.
                return null;
            }
        }

        /// <summary>
        /// Both keys must be exactly 32 bytes, and the error message states this as 256 bits.
        /// </summary>
        private static void CheckKeys(byte[] _cryptKey, byte[] _authKey)
        {
            if (_cryptKey == null || _cryptKey.Length != KeyBytes)
                throw new ArgumentException("Key needs to be " + KeyBytes * 8 + " bits", nameof(_cryptKey));
            if (_authKey == null || _authKey.Length != KeyBytes)
                throw new ArgumentException("Key needs to be " + KeyBytes * 8 + " bits", nameof(_authKey));
        }
    }
}
