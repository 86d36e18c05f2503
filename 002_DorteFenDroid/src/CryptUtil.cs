/*
 * Implements ICryptUtil with DES in CBC mode and PKCS7 padding, using the UTF-8 bytes of the key
 * as both key and IV. Text is UTF-8 encoded before encryption, and the cipher bytes travel as
 * Base64. Each call builds and disposes its own DES object, so calls share no state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DorteFen.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(DorteFen.Droid.CryptUtil))]
namespace DorteFen.Droid
{
    /// <summary>Base64(DES-CBC-PKCS7(UTF-8 text)), key = IV = the UTF-8 bytes of the 8-character key.</summary>
    public class CryptUtil : ICryptUtil
    {
        static DES Des(string key)
        {
            var des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            // DES needs an 8-byte key and IV, so a key whose UTF-8 form has any other length makes
            // these setters throw.
            des.Key = Encoding.UTF8.GetBytes(key);
            des.IV = Encoding.UTF8.GetBytes(key);
            return des;
        }

        public string EncryptDES(string text, string key)
        {
            using (var des = Des(key))
            using (var enc = des.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public string DecryptDES(string text, string key)
        {
            using (var des = Des(key))
            using (var dec = des.CreateDecryptor())
            {
                var bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
