/*
 * Encrypts a connection-string-like secret with one key file and decrypts it with that key and
 * with another. Each key is kept base64-encoded in its own temp file, and both files are removed
 * in finally.
 */
using System;
using System.IO;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.DBCore
{
    public class CryptoManagerTests
    {
        [Fact]
        public void TextEncryptedWithAKeyFileDecryptsOnlyWithThatKey()
        {
            var keyFile = Path.GetTempFileName();
            var otherKeyFile = Path.GetTempFileName();
            try
            {
                // The keys are written as base64 text, the form in which the test hands them to
                // Crypt and Decrypt through their paths.
                File.WriteAllText(keyFile, Convert.ToBase64String(CryptoManager.GenerateKey()));
                File.WriteAllText(otherKeyFile, Convert.ToBase64String(CryptoManager.GenerateKey()));
                const string secret = "Server=127.0.0.1;Uid=insight;Pwd=insight;";

                var crypted = CryptoManager.Crypt(secret, keyFile);

                Assert.NotEqual(secret, crypted);
                Assert.Equal(secret, CryptoManager.Decrypt(crypted, keyFile));
                // A wrong key does not throw; it gives back text other than the secret.
                Assert.NotEqual(secret, CryptoManager.Decrypt(crypted, otherKeyFile));
                // Text that was never encrypted comes back as it is.
                Assert.Equal(secret, CryptoManager.Decrypt(secret, keyFile));
            }
            finally
            {
                // Both files are deleted even when an assert fails, because GetTempFileName leaves
                // them on disk.
                File.Delete(keyFile);
                File.Delete(otherKeyFile);
            }
        }
    }
}
