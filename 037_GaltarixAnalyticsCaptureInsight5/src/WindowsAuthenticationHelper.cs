using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The Windows account properties the data service's login takes for Windows authentication,
	/// found in the directory as the Insight admin site finds them: its settings LDAPPath* (in
	/// adminConfig; none means the default directory). Errors of a directory are logged and the next
	/// one is tried, as IxbeDor.Insight.Common.Login.WindowsAuthenticationHelper does for the sites.
	/// </summary>
	internal static class WindowsAuthenticationHelper
	{
		public static void FillAccountProperties(string adminConfig, WindowsIdentity identity, List<ArrayOfKeyValueOfstringArrayOfstringty7Ep6D1KeyValueOfstringArrayOfstringty7Ep6D1> parameters)
		{
			var ldapPaths = new List<string>();
			var configuration = string.IsNullOrEmpty(adminConfig) || !System.IO.File.Exists(adminConfig) ? null : UpdateConfig.GetConfiguration(adminConfig);
			if (configuration != null)
				ldapPaths.AddRange(configuration.AppSettings.Settings.AllKeys.Where(k => k.StartsWith("LDAPPath")).Select(k => configuration.AppSettings.Settings[k].Value));
			if (ldapPaths.Count == 0)
				ldapPaths.Add(string.Empty);

			foreach (var path in ldapPaths)
			{
				try
				{
					var searcher = new DirectorySearcher(new DirectoryEntry(path));
					searcher.Filter = string.Format("(&(objectClass=user)(objectcategory=person)(sAMAccountName={0}))", identity.Name.Split('\\').Last());
					var result = searcher.FindOne();
					if (result == null)
						continue;
					foreach (PropertyValueCollection property in result.GetDirectoryEntry().Properties)
					{
						var values = property.Value is object[] ? ((object[])property.Value).Select(v => v.ToString()).ToArray() : new[] { Convert.ToString(property.Value) };
						parameters.Add(new ArrayOfKeyValueOfstringArrayOfstringty7Ep6D1KeyValueOfstringArrayOfstringty7Ep6D1 { Key = property.PropertyName, Value = values });
					}
					return;
				}
				catch (Exception e)
				{
					Logger.LogMessage_Debug(string.Format("Account properties of {0} could not be read from \"{1}\": {2}", identity.Name, path, e.Message));
				}
			}
		}
	}
}
