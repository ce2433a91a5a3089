/*
 * Encrypts and decrypts strings with AES, writing and reading base64 text, and computes lower-case
 * hex hashes. The one-argument Crypt and Decrypt first ask ConfiguredKeyFile for a key file named
 * by the Insight.KeyFile setting through GlobalServiceProvider. When one exists they delegate to
 * the key-file overloads; otherwise they use the built-in _key. Every AES path pairs the chosen
 * key with the same static _iv. Decryption is lenient: input that fails a quick shape check or
 * fails to decrypt is returned unchanged, and the key-file path retries with the built-in key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using IxbeDor.Insight.Common;


namespace IxbeDor.Insight.DBCore
{
    public class CryptoManager
    {
        // placeholder: supply the real 32-byte key
        private static readonly byte[] _key = new byte[32];
        // placeholder: supply the real 16-byte IV
        private static readonly byte[] _iv = new byte[16];

        /// <summary>
        /// Encrypts with the key file named by the setting Insight.KeyFile when there is one (the
        /// installer writes it into every config), else with the built-in key.
        /// </summary>
        public static string Crypt(string source)
        {
            // Null or empty input gives an empty string without touching AES. Decrypting that
            // result also gives an empty string.
            if (string.IsNullOrEmpty(source)) return string.Empty;
            var keyFile = ConfiguredKeyFile();
            // With a configured key file the built-in key is not used for encryption at all.
            if (keyFile != null) return Crypt(source, keyFile);

            using (var aesAlg = new AesCryptoServiceProvider())
            {
                var encryptor = aesAlg.CreateEncryptor(CryptoManager._key, CryptoManager._iv);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream((Stream)ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter((Stream)cs))
                            sw.Write(source);
                        // ms.ToArray is read only after the StreamWriter's using block ends.
                        // Disposing the writer closes the CryptoStream, which writes the final
                        // padded block; reading earlier would drop the tail of the ciphertext.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts with the configured key file (see Crypt) and then with the built-in key.
        /// </summary>
        public static string Decrypt(string source)
        {
            var keyFile = ConfiguredKeyFile();
            return keyFile != null ? Decrypt(source, keyFile) : DecryptWithBuiltInKey(source);
        }

        private static string DecryptWithBuiltInKey(string source)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;
            // Text that cannot be base64 is treated as plain and returned as it is: a length not a
            // multiple of 4, a space, a semicolon, or the literal "password". For example, "abc"
            // (length 3) comes back as "abc".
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
                // Bad base64, a wrong key and a padding error all end here with the input returned
                // unchanged. Callers therefore cannot tell plain text from a failed decryption.
                return source;
            }
        }

        /// <summary>
        /// Encrypts with the given key instead of the built-in one.
        /// </summary>
        public static string Crypt(string source, byte[] key)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;

            using (var aesAlg = new AesCryptoServiceProvider())
            {
                // A null key falls back to the built-in key. A key whose length AES rejects
                // (anything but 16, 24 or 32 bytes) makes CreateEncryptor throw.
                var encryptor = aesAlg.CreateEncryptor(key ?? _key, _iv);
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

        /// <summary>
        /// Encrypts with the base64 key stored in keyFile; no file name means the built-in key.
        /// </summary>
        public static string Crypt(string source, string keyFile)
        {
            // ReadKey returns the built-in key for a null or empty file name, so this then matches
            // the built-in encryption.
            return Crypt(source, ReadKey(keyFile));
        }

        /// <summary>
        /// Tries the key stored in keyFile first, then the built-in key; text that is not
        /// encrypted comes back as it is.
        /// </summary>
        public static string Decrypt(string source, string keyFile)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;
            if (source.Length % 4 != 0 || source.Contains(" ") || source.Contains(";") || source == "password") return source;

            // Without a file name only the built-in key is tried.
            if (!string.IsNullOrEmpty(keyFile))
            {
                try
                {
                    // A missing file, non-base64 file contents, a wrong key or a padding failure
                    // throws here. The exception is swallowed so the built-in key gets its turn.
                    return Decrypt(source, ReadKey(keyFile));
                }
                catch
                {
                    // the text may have been encrypted with the built-in key
                }
            }
            return DecryptWithBuiltInKey(source);
        }

        /// <summary>
        /// A new random 32-byte key.
        /// </summary>
        public static byte[] GenerateKey()
        {
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.KeySize = 256;
                aesAlg.GenerateKey();
                // KeySize 256 gives a 32-byte key. ReadKey expects such a key stored in the file
                // as base64 text.
                return aesAlg.Key;
            }
        }

        public static string GetHash(string text, Guid userId, int userType)
        {
            // Guid.ToString uses the hyphenated format, so the string overload always finds a
            // hyphen in the id.
            return GetHash(text, userId.ToString(), userType);
        }

        /// <summary>
        /// User type 0 hashes the text alone with SHA1; user type 1 salts it with the user id and
        /// hashes with SHA512. The result is lower-case hex.
        /// </summary>
        public static string GetHash(string text, string userId, int userType)
        {
            var hash = new byte[0];
            // Any user type other than 0 or 1 leaves hash empty, so the method returns an empty
            // string.
            switch (userType)
            {
                case 0:
                    hash = new SHA1CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
                    break;
                case 1:
                    if (string.IsNullOrEmpty(userId))
                    {
                        throw new ArgumentException("User id is not specified");
                    }
                    // tail is the index of the last hyphen. For a hyphenated GUID string that is
                    // 23, so Substring(tail) keeps the hyphen plus the last 12 hex digits, 13
                    // characters. An id with no hyphen gives -1, and Substring throws.
                    var tail = userId.LastIndexOf("-", StringComparison.InvariantCultureIgnoreCase);
                    var userBytes = System.Text.Encoding.UTF8.GetBytes(userId.Substring(tail));
                    // The fixed GUID string is cut at the same index, so both byte arrays line up
                    // position by position. The loop below reads adminBytes at each index of
                    // userBytes.
                    var adminBytes = System.Text.Encoding.UTF8.GetBytes(new Guid("9415B2A6-AED6-4E09-A478-9FFB3273A948").ToString().Substring(tail));
                    var salted = new System.Collections.Generic.List<byte>(System.Text.Encoding.UTF8.GetBytes(text));
                    for (var i = 0; i < userBytes.Length; i++)
                    {
                        // Each salt byte is the XOR of the matching user and fixed bytes; the
                        // leading hyphen XOR hyphen always gives 0.
                        salted.Add((byte)(userBytes[i] ^ adminBytes[i]));
                    }
                    hash = new SHA512CryptoServiceProvider().ComputeHash(salted.ToArray());
                    break;
            }
            return ToHex(hash);
        }

        /// <summary>
        /// Throws on bad base64, a wrong key or a padding error. Its only caller catches these.
        /// </summary>
        private static string Decrypt(string source, byte[] key)
        {
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                var decryptor = aesAlg.CreateDecryptor(key, _iv);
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

        /// <summary>
        /// The existing key file the setting Insight.KeyFile names; null without settings, setting
        /// or file.
        /// </summary>
        private static string ConfiguredKeyFile()
        {
            ISettingsManager settings;
            // Without a registered ISettingsManager, callers use the built-in key.
            if (!GlobalServiceProvider.TryGetService(out settings)) return null;
            var keyFile = settings.GetSetting("Insight.KeyFile");
            // A setting that names a file that does not exist counts as no setting, so Crypt
            // silently uses the built-in key.
            return !string.IsNullOrEmpty(keyFile) && File.Exists(keyFile) ? keyFile : null;
        }

        private static byte[] ReadKey(string keyFile)
        {
            return string.IsNullOrEmpty(keyFile) ? _key : Convert.FromBase64String(File.ReadAllText(keyFile));
        }

        private static string ToHex(byte[] hash)
        {
            var s = new System.Text.StringBuilder();
            foreach (var c in hash)
            {
                var reminder = (int)c % 16;
                var h = reminder > 9 ? ((char)(reminder - 10 + (int)'A')).ToString() : reminder.ToString();
                // Each byte becomes two hex digits, high nibble first, with letters upper case
                // until the final ToLower. For example, 0xAF: 175/16 = 10 gives 'A' and 175%16 =
                // 15 gives 'F', so the output is "af".
                var division = (int)c / 16;
                var l = division > 9 ? ((char)(division - 10 + (int)'A')).ToString() : division.ToString();
                s.AppendFormat("{0}{1}", (object)l, (object)h);
            }
            return s.ToString().ToLower();
        }

        /// <summary>
        /// Gives the same result as GetHash(text, id, 0): SHA1 of the UTF-8 text as lower-case hex,
        /// with the digit conversion written inline.
        /// </summary>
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
