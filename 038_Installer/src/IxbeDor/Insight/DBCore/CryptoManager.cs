using System;
using System.IO;
using System.Security.Cryptography;


namespace IxbeDor.Insight.DBCore
{
    public class CryptoManager
    {
        // placeholder: supply the real 32-byte key
        private static readonly byte[] _key = new byte[32];
        // placeholder: supply the real 16-byte IV
        private static readonly byte[] _iv = new byte[16];

        public static string Crypt(string source)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;

            using (var aesAlg = new AesCryptoServiceProvider())
            {
                var encryptor = aesAlg.CreateEncryptor(CryptoManager._key, CryptoManager._iv);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream((Stream)ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter((Stream)cs))
                            sw.Write(source);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        public static string Decrypt(string source)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;
            if (source.Length % 4 != 0 || source.Contains(" ") || source.Contains(";") || source == "password") return source;

            try
            { 
                using (var aesAlg = new AesCryptoServiceProvider())
                {
                    var decryptor = aesAlg.CreateDecryptor(_key, _iv);
                    using (var ms = new MemoryStream(Convert.FromBase64String(source)))
                    {
                        using (var cs = new CryptoStream((Stream)ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (var sr = new StreamReader((Stream)cs))
                                return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                return source;
            }
        }

        public static string GetHash(string text)
        {
            var arr = new SHA1CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
            var s = new System.Text.StringBuilder();
            foreach (var c in arr)
            {
                var reminder = (int)c % 16;
                var h = reminder > 9 ? ((char)(reminder - 10 + (int)'A')).ToString() : reminder.ToString();
                var division = (int)c / 16;
                var l = division > 9 ? ((char)(division - 10 + (int)'A')).ToString() : division.ToString();
                s.AppendFormat("{0}{1}", (object)l, (object)h);
            }
            return s.ToString().ToLower();
        }
    }
}
