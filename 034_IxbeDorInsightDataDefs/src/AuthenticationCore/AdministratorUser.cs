using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The built-in studio administrator the product acts as for its own work (updates, imports,
    /// saves done by the system): an administrator with the default studio user's id.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdministratorUser : User
    {
        /// <summary>
        /// Id of the default studio administrator (login "Administrator").
        /// </summary>
        public static readonly Guid DefaultStudioUserId = new Guid(DefaultStudioUserIdText);

        /// <summary>
        /// The id as the services write it in User.ID and compare it.
        /// </summary>
        private const string DefaultStudioUserIdText = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}";

        public AdministratorUser()
        {
            ID = DefaultStudioUserIdText;
            Name = "Administrator";
            Login = "Administrator";
            IsAdmin = true;
        }
    }
}
