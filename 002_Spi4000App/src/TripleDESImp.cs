/*
 * Encrypts and decrypts data with Triple DES in CBC mode and PKCS7 padding, using the fixed
 * byteKey. CreateDes builds each cipher with a freshly generated IV. The encrypt methods put that
 * 8-byte IV in front of the ciphertext, and TripleDesDecrypt reads it back from the same position.
 * Because the IV changes on every call, encrypting the same input twice gives different output.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Spi4000App
{
    public class TripleDESImp
    {
        public static readonly Encoding Encoder = Encoding.UTF8;

        public static readonly Byte[] byteKey = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };

        public static readonly String Key = byteKey.ToString();

        public static string TripleDesEncrypt(String plainText)
        {
            TripleDES des = CreateDes();
            ICryptoTransform ct = des.CreateEncryptor();
            Byte[] input = Encoding.UTF8.GetBytes(plainText);

            // Output is Base64 of IV followed by ciphertext. For example, 5 bytes of UTF-8 pad to
            // one 8-byte block, giving 16 bytes before encoding.
            return Convert.ToBase64String(des.IV.Concat(ct.TransformFinalBlock(input, 0, input.Length)).ToArray());
        }

        public static string TripleDesEncryptBase64String(String Base64Text)
        {
            TripleDES des = CreateDes();
            ICryptoTransform ct = des.CreateEncryptor();
            // The Base64 input is decoded first, so the raw bytes are encrypted and decryption
            // returns those bytes, not the Base64 text.
            Byte[] input = Convert.FromBase64String(Base64Text);

            return Convert.ToBase64String(des.IV.Concat(ct.TransformFinalBlock(input, 0, input.Length)).ToArray());
        }
        public static Byte[] TripleDesEncryptBytes(Byte[] input)
        {
            TripleDES des = CreateDes();
            ICryptoTransform ct = des.CreateEncryptor();

            return des.IV.Concat(ct.TransformFinalBlock(input, 0, input.Length)).ToArray();
        }

        private static void PadToMultipleOf(ref byte[] src, int pad)
        {
            // Rounds the length up to a multiple of pad. A length of 10 with pad 8 gives
            // (10+7)/8*8 = 16. Lengths of 0 or 16 stay the same. Array.Resize fills new bytes with
            // zeros.
            int len = (src.Length + pad - 1) / pad * pad;
            Array.Resize(ref src, len);
        }

        private byte[] CreateHash(String toHash)
        {
            var provider = new MD5CryptoServiceProvider();
            byte[] hash = provider.ComputeHash(Encoding.UTF8.GetBytes(toHash));
            provider.Clear();
            return hash;
        }

        public static Byte[] TripleDesDecrypt(String cypherText)
        {
            TripleDES des = CreateDes();
            Byte[] input = Convert.FromBase64String(cypherText);

            // The first 8 bytes are the IV written by the encrypt methods. The rest is the
            // ciphertext, which must be a whole number of 8-byte blocks with valid padding.
            des.IV = input.Take(8).ToArray();
            input = input.Skip(8).ToArray();

            return des.CreateDecryptor().TransformFinalBlock(input, 0, input.Length);
        }

        /// Generates a usable TripleDESCryptoServiceProvider
        public static TripleDES CreateDes()
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            var desc = new TripleDESCryptoServiceProvider { Key = byteKey };

            // A new random IV each time. Decryption must overwrite it with the IV stored in the
            // data.
            desc.GenerateIV();
            desc.Padding = PaddingMode.PKCS7;
            desc.Mode = CipherMode.CBC;

            return desc;
        }
    }
}
