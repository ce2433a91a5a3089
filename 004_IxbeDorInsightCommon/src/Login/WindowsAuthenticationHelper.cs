/*
 * Looks a Windows account up in Active Directory and copies every property of the directory entry
 * into the parameters dictionary as lists of strings. Each setting whose key starts with
 * "LDAPPath" is tried in turn. A path is skipped when the value of its first naming component
 * differs from the domain part of the account name, and the loop stops at the first path where the
 * user is found. With no such settings, one search runs with an empty path. Group membership is
 * turned into plain group names: memberOf DNs are cut to their first value, and the primary group
 * is resolved separately through its SID. Errors are logged per path, and the next path is then
 * tried.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text;
using log4net;

namespace IxbeDor.Insight.Common.Login
{
    public static class WindowsAuthenticationHelper
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof (WindowsAuthenticationHelper));

        public static void FillAccountProperties(WindowsIdentity identity, Dictionary<string, List<string>> parameters)
        {
            ISettingsManager settings = GlobalServiceProvider.GetService<ISettingsManager>();

            string authenticatedAccount = identity.Name;

            // Every matching key contributes its value; the order is whatever FindKeys returns.
            List<string> ldapPaths = settings.FindKeys(key => key.StartsWith("LDAPPath")).Select(key => settings.GetSetting(key)).ToList();
            if (ldapPaths.Count == 0)
            {
                // An empty path keeps the loop running once; it skips the domain check and binds
                // to the default directory.
                ldapPaths.Add(String.Empty);
            }

            foreach (string path in ldapPaths)
            {
                if (!String.IsNullOrEmpty(path))
                {
                    string dcName = path.Split('/').Last().Split(',').First().Split('=').Last();
                    if (!String.Equals(dcName, authenticatedAccount.Split('\\').First(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                }

                try
                {
                    var entry = new DirectoryEntry(path);
                    var searcher = new DirectorySearcher(entry);
                    searcher.Filter = string.Format("(&(objectClass=user)(objectcategory=person)(sAMAccountName={0}))",
                                                    identity.Name.Split('\\').Last());

                    SearchResult result = searcher.FindOne();
                    if (result != null)
                    {
                        DirectoryEntry account = result.GetDirectoryEntry();

                        // Each property arrives as a PropertyValueCollection: multi-valued ones
                        // expose an object[] Value, single-valued ones a scalar.
                        foreach (var propertyKey in account.Properties)
                        {
                            var propertyValue = propertyKey as PropertyValueCollection;
                            if (propertyValue != null)
                            {
                                List<string> values;
                                if ("memberOf"
                                    .Equals(
                                        propertyValue.PropertyName,
                                        StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // memberOf is replaced by readable group names, and the
                                    // primary group is added to them; the primary group is not
                                    // part of memberOf.
                                    values = GetGroups(account, path);
                                } else if (propertyValue.Value is object[])
                                {
                                    values= (propertyValue.Value as object[]).Select(val => val.ToString()).ToList();
                                }
                                else
                                {
                                    values = new List<string>{propertyValue.Value.ToString()};
                                }
                                // Values are appended to any list already under that property
                                // name, so entries already in the dictionary are kept and
                                // extended, not replaced.
                                if (!parameters.ContainsKey(propertyValue.PropertyName))
                                {
                                    parameters.Add(propertyValue.PropertyName, new List<string>());
                                }
                                parameters[propertyValue.PropertyName].AddRange(values);
                            }
                        }

                        // The first path that finds the user ends the search; later paths are not
                        // consulted.
                        break;
                    }
                }
                catch (Exception exc)
                {
                    // The failing path is logged as the message; the loop then goes on to the next
                    // path.
                    Logger.Error(path, exc);
                }
            }
        }

        private static List<string> GetGroups(DirectoryEntry accountEntry, string ldapPath)
        {
            // Builds the group-name list from each memberOf DN, dropping entries that yield no
            // name, then adds the primary group's name.
            int groupsCount = accountEntry.Properties["memberOf"].Count;
            string dn;
            var groups= new List<string>();

            for (int i = 0; i < groupsCount; i++)
            {
                dn = (string)accountEntry.Properties["memberOf"][i];
                string name = GetNameFromDN(dn);
                if (!String.IsNullOrEmpty(name))
                {
                    groups.Add(name);
                }
            }

            string primaryGroup = GetPrimaryGroupName(accountEntry, ldapPath);
            if (!String.IsNullOrEmpty(primaryGroup))
            {
                groups.Add(primaryGroup);
            }

            return groups;
        }

        /// <summary>
        /// Returns the text between the first '=' and the first ',' (both searched from index 1);
        /// "CN=Sales,OU=Groups,DC=corp" gives start 2, stop 8 and the result "Sales". Without an
        /// '=', the result is empty.
        /// </summary>
        private static string GetNameFromDN(string dn)
        {
            int start = dn.IndexOf("=", 1);
            int stop = dn.IndexOf(",", 1);

            if (start == -1)
            {
                return String.Empty;
            }

            return dn.Substring(start + 1, stop - start - 1);
        }

        private static string GetPrimaryGroupName(DirectoryEntry accountEntry, string ldapPath)
        {
            int id = (int)accountEntry.Properties["primaryGroupID"].Value;
            // The code maps this ID straight to "Domain Users" with no directory query.
            if (id == 513)
            {
                return "Domain Users";
            }

            // The group SID is the user's objectSid with its last four bytes replaced by the
            // primary group ID in little-endian order. Each byte is written as \xx for the LDAP
            // filter, e.g. ID 1105 (0x451) appends \51\04\00\00.
            byte[] sid = (byte[])accountEntry.Properties["objectSid"].Value;

            StringBuilder sb = new StringBuilder();

            for (uint i = 0; i < sid.Length - 4; i++)
            {
                sb.AppendFormat("\\{0:x2}", sid[i]);
            }

            for (uint i = 0; i < 4; i++)
            {
                sb.AppendFormat("\\{0:x2}", id & 255);
                id >>= 8;
            }

            // The group is searched under the same path that found the user; an empty path uses
            // the default directory.
            var searcher = new DirectorySearcher(ldapPath);
            searcher.Filter = string.Format("(&(objectCategory=Group)(objectSID={0}))", sb);
            searcher.PropertiesToLoad.Add("distinguishedName");
            SearchResult searchResult = searcher.FindOne();
            if (searchResult != null)
            {
                string groupDN = (string)searchResult.Properties["distinguishedName"][0];
                return GetNameFromDN(groupDN);
            }

            // An empty result means no matching group was found; GetGroups then adds nothing.
            return string.Empty;
        }
    }
}
