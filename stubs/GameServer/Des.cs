// The game server's plain stand-in: the DES that the client's GameMathf.DecryptDES undoes
// (DES-CBC, key = IV = the first 8 bytes of the UTF-8 key, PKCS7 padding, base64 text).
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    public static class Des
    {
        public static string Encrypt(string plain, string key)
        {
            byte[] k = new byte[8];
            Array.Copy(Encoding.UTF8.GetBytes(key), k, 8);
            using (DES des = DES.Create())
            {
                des.Key = k;
                return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(plain), k, PaddingMode.PKCS7));
            }
        }
    }
}
