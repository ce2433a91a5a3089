/*
 * Builds licence files by hand: an XML-serialised licence in base64 inside an envelope, with a
 * Signature element that is optional. It checks that the manager loads both an unsigned file and a
 * file with a signature not made for it, marks each as unverified, and refuses to check or install
 * it.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class LicenseTests
    {
        /// <summary>
        /// A null signature leaves the Signature element out entirely, which is a different case
        /// from a signature that is present but wrong.
        /// </summary>
        private static byte[] LicenseFile(string signature)
        {
            var body = new InsightLicense { Customer = "Test", EndTime = DateTime.Today.AddDays(30), MaximumNamedUsers = 10 };
            // The body grants the Studio permission, so when HasActionPermission returns false
            // below, the failed verification is what withholds it.
            body.Permissions[ActionCategory.Studio.Id] = EPermissionType.Access;
            var data = new MemoryStream();
            new XmlSerializer(typeof(InsightLicense)).Serialize(data, body);
            return Encoding.UTF8.GetBytes("<InsightLicenseFile><License>" + Convert.ToBase64String(data.ToArray()) + "</License>"
                + (signature == null ? "" : "<Signature>" + signature + "</Signature>") + "</InsightLicenseFile>");
        }

        [Fact]
        public void AnUnsignedOrWronglySignedLicenceIsRefused()
        {
            var manager = new InsightLicenseManager();
            foreach (var file in new[] { LicenseFile(null), LicenseFile(Convert.ToBase64String(new byte[128])) })
            {
                // LoadLicense does not throw on either file; it returns a licence whose Verified
                // is false.
                var license = manager.LoadLicense(file);
                Assert.False(license.Verified);
                Assert.False(license.HasActionPermission(ActionCategory.Studio));
                // Both CheckLicense and InstallLicense report the refusal as a WCF fault carrying
                // a LicenseException.
                Assert.Throws<FaultException<LicenseException>>(() => license.CheckLicense());
                Assert.Throws<FaultException<LicenseException>>(() => manager.InstallLicense(file));
            }
        }
    }
}
