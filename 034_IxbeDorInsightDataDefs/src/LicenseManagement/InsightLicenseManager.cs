using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Tenants;
using log4net;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    /// <summary>
    /// Reads, checks and installs licence files, and signs/verifies data with an RSA key.
    /// A licence file is XML: &lt;InsightLicenseFile&gt; with &lt;License&gt; (the licence XML, base64)
    /// and &lt;Signature&gt; (base64 RSA/SHA1 signature of those licence bytes). A licence counts
    /// (Verified) only when the signature checks with the public key of InnerSignatures; a file
    /// without signature, with a wrong one or that can't be read gives a licence that is not
    /// verified, and such a file is not installed. Licence files lie in the licence folder of the
    /// file storage (EStorageContainerType.License), a tenant's in its licence subfolder.
    /// </summary>
    public class InsightLicenseManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(InsightLicenseManager));

        public const string LicenseFileExtension = ".lic";

        private RSAParameters? _key;
        private bool _hasPrivateKey;

        #region Keys and signatures

        /// <summary>
        /// Sets the RSA key from its stored form: the key numbers one after another, each a byte
        /// array written by BinaryFormatter (public key: exponent, modulus; private key also D, P,
        /// Q, DP, DQ, InverseQ).
        /// </summary>
        public void SetKey(byte[] keyData, bool isPrivate)
        {
            if (keyData == null)
                throw new ArgumentNullException(nameof(keyData));

            var parts = new List<byte[]>();
            using (var stream = new MemoryStream(keyData))
            {
                var formatter = new BinaryFormatter();
                while (stream.Position < stream.Length)
                {
                    var part = formatter.Deserialize(stream) as byte[];
                    if (part == null)
                        throw new CryptographicException("Key data is not valid.");
                    parts.Add(part);
                }
            }

            var needed = isPrivate ? 8 : 2;
            if (parts.Count < needed)
                throw new CryptographicException("Key data is not valid.");

            var parameters = new RSAParameters { Exponent = parts[0], Modulus = parts[1] };
            if (isPrivate)
            {
                parameters.D = parts[2];
                parameters.P = parts[3];
                parameters.Q = parts[4];
                parameters.DP = parts[5];
                parameters.DQ = parts[6];
                parameters.InverseQ = parts[7];
            }
            _key = parameters;
            _hasPrivateKey = isPrivate;
        }

        /// <summary>
        /// Signs data; needs a private key (SetKey with isPrivate).
        /// </summary>
        public byte[] Sign(byte[] data)
        {
            if (!_key.HasValue || !_hasPrivateKey)
                throw new CryptographicException("No private key to sign with.");
            using (var rsa = CreateProvider())
            {
                rsa.ImportParameters(_key.Value);
                return rsa.SignData(data, new SHA1CryptoServiceProvider());
            }
        }

        /// <summary>
        /// Whether signature is a signature of data made with the key's private part; false
        /// without a key or for anything that is not a valid signature.
        /// </summary>
        public bool IsVerified(byte[] data, byte[] signature)
        {
            if (!_key.HasValue || data == null || signature == null || signature.Length == 0)
                return false;
            try
            {
                using (var rsa = CreateProvider())
                {
                    var publicPart = new RSAParameters { Exponent = _key.Value.Exponent, Modulus = _key.Value.Modulus };
                    rsa.ImportParameters(publicPart);
                    return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
                }
            }
            catch (CryptographicException e)
            {
                Logger.Warn("Signature check failed.", e);
                return false;
            }
        }

        private static RSACryptoServiceProvider CreateProvider()
        {
            return new RSACryptoServiceProvider(new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore }) { PersistKeyInCsp = false };
        }

        #endregion

        #region Licence files

        /// <summary>
        /// Reads a licence from the bytes of a licence file and checks its signature. A file that
        /// can't be read or isn't signed gives a licence that is not verified (and allows nothing).
        /// </summary>
        public InsightLicense LoadLicense(byte[] licenseFile)
        {
            if (licenseFile == null || licenseFile.Length == 0)
            {
                Logger.Warn("Licence file is empty.");
                return new InsightLicense();
            }

            byte[] licenseData;
            byte[] signature;
            try
            {
                var document = new XmlDocument { XmlResolver = null };
                using (var stream = new MemoryStream(licenseFile))
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    document.Load(reader);
                }
                var root = document.DocumentElement;
                var licenseNode = root == null || root.Name != "InsightLicenseFile" ? null : root.SelectSingleNode("License");
                var signatureNode = root == null ? null : root.SelectSingleNode("Signature");
                if (licenseNode == null || string.IsNullOrWhiteSpace(licenseNode.InnerText))
                {
                    Logger.Warn("Licence file holds no licence.");
                    return new InsightLicense();
                }
                licenseData = Convert.FromBase64String(licenseNode.InnerText.Trim());
                signature = signatureNode == null || string.IsNullOrWhiteSpace(signatureNode.InnerText)
                    ? new byte[0]
                    : Convert.FromBase64String(signatureNode.InnerText.Trim());
            }
            catch (Exception e) when (e is XmlException || e is FormatException)
            {
                Logger.Warn("Licence file can't be read.", e);
                return new InsightLicense();
            }

            InsightLicense license;
            try
            {
                using (var stream = new MemoryStream(licenseData))
                {
                    license = (InsightLicense)new XmlSerializer(typeof(InsightLicense)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException e)
            {
                Logger.Warn("Licence can't be read.", e);
                return new InsightLicense();
            }

            license.Verified = InnerSignatures.VerifySignature(licenseData, signature);
            if (!license.Verified)
            {
                Logger.Warn("Licence signature is missing or wrong; the licence is refused.");
                // Nothing of an unsigned licence counts.
                license.Permissions.Clear();
            }
            return license;
        }

        /// <summary>
        /// The licence of the installation (or tenant) made of all its verified licence files;
        /// without any it is not verified and allows nothing.
        /// </summary>
        public InsightLicense GetInsightLicense()
        {
            return GetInsightLicense(null);
        }

        public InsightLicense GetInsightLicense(Tenant tenant)
        {
            return InsightLicense.Merge(GetInsightLicenses(tenant));
        }

        public List<InsightLicense> GetInsightLicenses()
        {
            return GetInsightLicenses(null);
        }

        /// <summary>
        /// Every licence file of the installation (or tenant), verified or not.
        /// </summary>
        public List<InsightLicense> GetInsightLicenses(Tenant tenant)
        {
            var result = new List<InsightLicense>();
            var storage = new FileStorageManager(null, EStorageContainerType.License);
            var folder = GetFolder(tenant);
            IEnumerable<DocumentModels.FileProcessor.ItemInfo> items;
            try
            {
                items = storage.GetDirectoryItem(folder, false).ToList();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Logger.Warn("Licence folder can't be read.", e);
                return result;
            }

            foreach (var item in items.Where(item => item.ItemType == (int)ENIOSMasterDetailDataNodeTypes.File &&
                                                     item.Name.EndsWith(LicenseFileExtension, StringComparison.OrdinalIgnoreCase))
                                      .OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase))
            {
                byte[] data;
                try
                {
                    data = storage.Read(item.Name, folder);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Logger.Warn($"Licence file {item.Name} can't be read.", e);
                    continue;
                }
                var license = LoadLicense(data);
                license.FileNames = new List<string> { item.Name };
                result.Add(license);
            }
            return result;
        }

        public InsightLicense InstallLicense(byte[] licenseFile)
        {
            return InstallLicense(null, licenseFile);
        }

        /// <summary>
        /// Saves a licence file in the licence folder (the tenant's) under a new name; a licence
        /// that is not verified is refused (FaultException of LicenseException) and not saved.
        /// </summary>
        public InsightLicense InstallLicense(Tenant tenant, byte[] licenseFile)
        {
            var license = LoadLicense(licenseFile);
            if (!license.Verified)
            {
                throw new FaultException<LicenseException>(
                    new LicenseException(LicenseException.CorruptedLicenseMessage, false), LicenseException.CorruptedLicenseMessage);
            }

            var storage = new FileStorageManager(null, EStorageContainerType.License);
            var fileName = GetAvailableLicenseFileName(tenant);
            storage.Save(fileName, licenseFile, GetFolder(tenant), false, false);
            license.FileNames = new List<string> { fileName };
            return license;
        }

        public string GetAvailableLicenseFileName()
        {
            return GetAvailableLicenseFileName(null);
        }

        /// <summary>
        /// A licence file name not used yet in the folder (license1.lic, license2.lic …).
        /// </summary>
        public string GetAvailableLicenseFileName(Tenant tenant)
        {
            var storage = new FileStorageManager(null, EStorageContainerType.License);
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var item in storage.GetDirectoryItem(GetFolder(tenant), false))
                    used.Add(item.Name);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Logger.Warn("Licence folder can't be read.", e);
            }

            for (var i = 1; ; i++)
            {
                var name = "license" + i + LicenseFileExtension;
                if (!used.Contains(name))
                    return name;
            }
        }

        private static string GetFolder(Tenant tenant)
        {
            var folder = tenant?.GetLicenseDirectory();
            return string.IsNullOrEmpty(folder) ? null : folder;
        }

        #endregion
    }
}
