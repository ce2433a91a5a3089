/*
 * Locates the .NET Framework directories and their machine.config files under the Windows
 * directory. It also makes sure the version 4 machine.config lists the Oracle Data Provider for
 * .NET factory. FindAndReplaceOdpProviderNode reads both configs. When only the 2.0 one has the
 * entry, it copies it into the version 4 one through AddOdpProviderNode, which rewrites that file
 * on disk.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class FrameworkManager
    {

        public static string GetFrameworkPath(bool is64Bit, FrameworkVersion version)
        {
            string strPath = String.Empty;

            var bit = is64Bit ? "64" : "";

            var winDir = Environment.GetEnvironmentVariable("windir");

            switch (version)
            {
                // Lists the subfolders of the Framework directory and takes the first name
                // containing "2.0". When none matches, the version part of the result is empty.
                case FrameworkVersion.Second:
                    strPath = String.Format("Microsoft.NET\\Framework{0}", bit);
                    if (winDir != null)
                    {
                        strPath = Path.Combine(winDir, strPath);

                        DirectoryInfo dir = new DirectoryInfo(strPath);
                        strPath = (dir.GetDirectories().Where(f => f.Name.Contains("2.0"))).Select(f => f.Name).FirstOrDefault() ?? String.Empty;
                    }
                    break;
                case FrameworkVersion.Forth:
                    // Uses the version of the runtime executing this code. For example,
                    // 4.0.30319.42000 loses its last component and becomes "v4.0.30319".
                    strPath = Environment.Version.ToString();

                    int lastIndex = strPath.LastIndexOf(".");

                    strPath = "v" + strPath.Substring(0, lastIndex);
                    break;
            }

            // A null windir is formatted as an empty string.
            return String.Format("{0}\\Microsoft.NET\\Framework{1}\\{2}", winDir, bit, strPath);
        }

        /// <summary>
        /// Checks the 32-bit Framework directory before the 64-bit one. It returns an empty string
        /// when neither has Config\machine.config.
        /// </summary>
        private static string FindMachineConfig(FrameworkVersion frameworkVersion)
        {
            var machineConfig = Path.Combine(GetFrameworkPath(false, frameworkVersion), "Config\\machine.config");
            if (!File.Exists(machineConfig))
            {
                machineConfig= Path.Combine(GetFrameworkPath(true, frameworkVersion), "Config\\machine.config");
                if (!File.Exists(machineConfig))
                {
                    return string.Empty;
                }
            }
            return machineConfig;
        }

        private static void AddOdpProviderNode(string machineConfig4, XmlNode odp2Node)
        {
            XmlDocument docConfig4 = new XmlDocument();
            docConfig4.Load(machineConfig4);
            XmlNode dbProviderFactories = docConfig4.SelectSingleNode("configuration/system.data/DbProviderFactories");
            if (dbProviderFactories != null)
            {
                // The node belongs to the 2.0 document, so it must be imported deep, with its
                // attributes and children, before it can be appended here. Nothing is saved when
                // the version 4 file has no DbProviderFactories section.
                XmlNode importNode = docConfig4.ImportNode(odp2Node, true);
                dbProviderFactories.AppendChild(importNode);
                docConfig4.Save(machineConfig4);
            }
        }

        public enum FrameworkVersion
        {
            Second,
            Forth,

        }

        public enum OdpProviderRes
        {
            Registered,
            Added,
            NotFound
        }

        /// <summary>
        /// Returns NotFound when there is no version 4 machine.config or neither file has the
        /// entry. Returns Added when the entry is only in 2.0 and has been copied. Returns
        /// Registered when version 4 already has it, whatever the 2.0 file holds.
        /// </summary>
        public static OdpProviderRes FindAndReplaceOdpProviderNode()
        {
            string machineConfig4 = FindMachineConfig(FrameworkVersion.Forth);
            if (string.IsNullOrEmpty(machineConfig4))
            {
                return OdpProviderRes.NotFound;
            }
            XmlDocument docConfig4 = new XmlDocument();
            docConfig4.Load(machineConfig4);

            XmlNode odpNode4 = docConfig4.SelectSingleNode("configuration/system.data/DbProviderFactories/add[@name='Oracle Data Provider for .NET']");

            string machineConfig2 = FindMachineConfig(FrameworkVersion.Second);
            XmlDocument docConfig2 = new XmlDocument();
            // A missing 2.0 config leaves docConfig2 empty, so the lookup below returns null
            // instead of failing.
            if (!string.IsNullOrEmpty(machineConfig2))
            {
                docConfig2.Load(machineConfig2);
            }

            XmlNode odpNode2 = docConfig2.SelectSingleNode("configuration/system.data/DbProviderFactories/add[@name='Oracle Data Provider for .NET']");

            if (odpNode2 == null && odpNode4 == null)
            {
                return OdpProviderRes.NotFound;
            }
            if (odpNode2 != null && odpNode4 == null)
            {
                AddOdpProviderNode(machineConfig4, odpNode2);
                return OdpProviderRes.Added;
            }
            return OdpProviderRes.Registered;
        }
    }
}
