/*
 * Fingerprints the machine by joining its name, processor count, OS platform and its adapters'
 * physical addresses with '|' and hashing that UTF-8 text with SHA-1 into 20 bytes.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    /// <summary>
    /// Identifies this machine towards the licence service: a hash of its name, its processor
    /// count, its operating system and its network adapters' addresses.
    /// </summary>
    public static class MachineInfo
    {
        public static byte[] GetMachineHash()
        {
            var text = new StringBuilder();
            text.Append(Environment.MachineName).Append('|');
            text.Append(Environment.ProcessorCount).Append('|');
            text.Append(Environment.OSVersion.Platform).Append('|');
            // If adapters can't be listed, only the first three values are hashed, so the result
            // differs from a run that read them.
            try
            {
                // Loopback adapters and empty addresses are skipped; ordinal sorting makes the
                // hash independent of enumeration order.
                foreach (var address in NetworkInterface.GetAllNetworkInterfaces()
                             .Where(item => item.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                             .Select(item => item.GetPhysicalAddress().ToString())
                             .Where(address => !string.IsNullOrEmpty(address))
                             .OrderBy(address => address, StringComparer.Ordinal))
                {
                    text.Append(address).Append('|');
                }
            }
            catch (NetworkInformationException)
            {
            }
            using (var sha = SHA1.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
            }
        }
    }
}
