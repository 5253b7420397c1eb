/*
 * Encrypts strings with AES (CBC mode, PKCS7 padding) and carries the ciphertext as Base64 text.
 * EncryptString passes the UTF-8 bytes of text and key to Encrypt and Base64-encodes the result.
 * DecryptString reverses this with Base64.DecodeWithString, Decrypt and
 * CommUtil.SubStringFromByte. Both directions must use the same key string.
 */
using System.Text;
using System.Security.Cryptography;

namespace NortaRen.Common
{
    public static class AESCrypto
    {
        // AES 암호화 함수
        public static string EncryptString(string data, string key)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(data))
            {
                return null;
            }

            string result = null;
            // Any exception in this block, such as a key whose UTF-8 length is not a valid AES
            // size, is swallowed and leaves result null.
            try
            {
                byte[] bParameterData = Encoding.UTF8.GetBytes(data);
                byte[] bKey = Encoding.UTF8.GetBytes(key);
                byte[] bEncrypedParam = Encrypt(bParameterData, bKey);
                if (bEncrypedParam != null && bEncrypedParam.Length != 0)
                {
                    // Example: 5 bytes of text pad to one 16-byte block, which encodes to 24
                    // Base64 characters.
                    result = Base64.EncodeToString(ref bEncrypedParam);
                }
            }
            catch
            {
            }

            return result;
        }

        // AES 암호풀기 함수
        public static string DecryptString(string data, string key)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(data))
            {
                return null;
            }

            string result = null;
            // Bad Base64 makes DecodeWithString return null, so Decrypt returns null too; a
            // padding error from a wrong key throws and is swallowed here.
            try
            {
                byte[] bParameterData = Base64.DecodeWithString(data);
                byte[] bKey = Encoding.UTF8.GetBytes(key);
                byte[] bDecrypedParam = Decrypt(bParameterData, bKey);
                if (bDecrypedParam != null && bDecrypedParam.Length != 0)
                {
                    result = CommUtil.SubStringFromByte(ref bDecrypedParam, 0, 0);
                }
            }
            catch
            {
            }

            return result;
        }

        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            // The string wrappers catch exceptions, but this method does not, so callers get a
            // CryptographicException for an invalid key length.
            if (data == null || data.Length == 0 || key == null || key.Length == 0) return null;

            byte[] retstr = null;

            using (AesCryptoServiceProvider aesKey = new AesCryptoServiceProvider())
            {
                // AES 사용객체의 비밀키 설정
                aesKey.KeySize = 256; //키사이즈
                aesKey.BlockSize = 128; // 블록할 단위
                // Setting Key replaces KeySize with the key's own length, so it must be 16, 24 or
                // 32 bytes; a 32-character ASCII string gives AES-256.
                aesKey.Key = key;
                // AES 사용객체의 초기화 벡터 설정
                aesKey.IV = new byte[16];
                aesKey.Padding = PaddingMode.PKCS7; // 패딩 방식
                aesKey.Mode = CipherMode.CBC; // 암호알고리즘 운용모드

                ICryptoTransform cryptoTransform = aesKey.CreateEncryptor();
                // Output is the input rounded up to the next multiple of 16, with a full extra
                // block when already aligned: 16 bytes in, 32 out.
                retstr = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
            }

            return retstr;
        }

        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            if (data == null || data.Length == 0 || key == null || key.Length == 0) return null;

            byte[] retstr = null;

            using (AesCryptoServiceProvider aesKey = new AesCryptoServiceProvider())
            {
                // AES 사용객체의 비밀키 설정
                aesKey.KeySize = 256; //키사이즈
                aesKey.BlockSize = 128; // 블록할 단위
                aesKey.Key = key;
                // AES 사용객체의 초기화 벡터 설정
                aesKey.IV = new byte[16];
                aesKey.Padding = PaddingMode.PKCS7; // 패딩 방식
                aesKey.Mode = CipherMode.CBC; // 암호알고리즘 운용모드

                ICryptoTransform cryptoTransform = aesKey.CreateDecryptor();
                // Settings must match Encrypt exactly; the final block strips the PKCS7 padding
                // and throws if it is malformed.
                retstr = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
            }

            return retstr;
        }
    }
}
