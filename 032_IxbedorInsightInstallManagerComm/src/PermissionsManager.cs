/*
 * Grants the world group read-and-execute access to a directory, inherited by its subfolders and
 * files. Any error is logged and not rethrown.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using log4net;
using System.IO;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class PermissionsManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WebRegistrator));

        public static void SetPermissionsForDirectory(string directory)
        {
            try
            {
                _logger.Info(String.Format("Set permissions for {0}", directory));
                // The well-known world SID is translated to an account name at run time, so the
                // name matches the system's language. If the translation gives no NTAccount, no
                // rule is added.
                var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;
                if (ntAccount != null)
                {
                    var username = ntAccount.ToString();
                    var dSecurity = Directory.GetAccessControl(directory);
                    dSecurity.AddAccessRule(new FileSystemAccessRule(username,
                    FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                    // The new rule is added to the directory's existing access rules rather than
                    // replacing them.
                    Directory.SetAccessControl(directory, dSecurity);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }
    }
}
