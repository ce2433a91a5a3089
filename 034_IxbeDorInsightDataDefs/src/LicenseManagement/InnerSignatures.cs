using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    /// <summary>
    /// Signs and verifies license request data.
    /// </summary>
    public class InnerSignatures
    {
        /// <summary>
        /// Private key used for signing license requests.
        /// </summary>
        private const string PrivateKey = "<PRIVATE_KEY_PLACEHOLDER>";

        /// <summary>
        /// Public key used for verifying license requests.
        /// </summary>
        private const string PublicKey =
            @"AAEAAAD/////AQAAAAAAAAAPAQAAAAMAAAACAQABCwABAAAA/////wEAAAAAAAAADwEAAACAAAAAAueu9e5W8GPwF3yIQUQRaZ71S/2S8k7BMgWWS0ClFEfOfcF6y08dBKO3Kv0bKSilKV4ZFhC1SRmSbkqgrk9fozsl/PMdcl7SdbQ4nIB5z9r+BKob7RKsITfylZ+ZAUX1MMWz2ZZMSibhMY4Gbsf2nUAXgUAJfyOMPyga11jOuvWJCw==";

        /// <summary>
        /// Signs the specified data with private key hardcoded in this class.
        /// </summary>
        /// <param name="data">The data to sign.</param>
        /// <returns>A signature for the <paramref name="data"></paramref>.</returns>
        public static byte[] Sign(byte[] data)
        {
            InsightLicenseManager manager = new InsightLicenseManager();
            // The second argument marks the key material as private so the manager can sign;
            // verification passes false with the public key.
            manager.SetKey(Convert.FromBase64String(PrivateKey), true);
            return manager.Sign(data);
        }

        /// <summary>
        /// Verifies specified data with specified signature using public key hardcoded in this class.
        /// </summary>
        /// <param name="data">The data to verify.</param>
        /// <param name="signature">The signature.</param>
        /// <returns>Whether the signature for the specified data is valid.</returns>
        public static bool VerifySignature(byte[] data, byte[] signature)
        {
            InsightLicenseManager manager = new InsightLicenseManager();
            // A fresh manager per call keeps the public key state local to this verification.
            manager.SetKey(Convert.FromBase64String(PublicKey), false);
            return manager.IsVerified(data, signature);
        }

        public static byte[] GetLicenseRequestDataForSignature(ICollection<string> registrationInfoKeys, ICollection<string> registrationInfoValues)
        {
            StringBuilder stringToSign = new StringBuilder();

            // Both counts are prepended so the signed text fixes how many keys and values were
            // given, though the digits are joined with no separator.
            stringToSign.Append(registrationInfoKeys.Count.ToString());
            stringToSign.Append(registrationInfoValues.Count.ToString());

            // Keys and values are concatenated without delimiters, so signer and verifier must
            // enumerate both collections in the same order to get identical bytes.
            foreach (string key in registrationInfoKeys)
            {
                stringToSign.Append(key);
            }

            foreach (string value in registrationInfoValues)
            {
                stringToSign.Append(value);
            }
            // UTF-16 little-endian bytes; the other side must encode with Encoding.Unicode as well
            // or the signature will not match.
            return Encoding.Unicode.GetBytes(stringToSign.ToString());
        }
    }
}
