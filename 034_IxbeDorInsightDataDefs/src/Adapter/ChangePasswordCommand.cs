/*
 * Carries a password change request as a TransportCommand: the old password, the new password and
 * the user name travel as data members when the command is serialized.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    public class ChangePasswordCommand: TransportCommand
    {
        private string _oldPassword;
        private string _newPassword;
        private string _user;

        /// <summary>
        /// The arguments come in the order old password, new password, user, and all three are
        /// strings, so swapped arguments still compile.
        /// </summary>
        public ChangePasswordCommand( string oldPassword, string newPassword, string user )
        {
            _newPassword = newPassword;
            _oldPassword = oldPassword;
            _user = user;
        }

        [DataMember]
        public string OldPassword
        {
            get => _oldPassword;
            set => _oldPassword = value;
        }

        [DataMember]
        public string NewPassword
        {
            get => _newPassword;
            set => _newPassword = value;
        }

        [DataMember]
        public string User
        {
            get => _user;
            set => _user = value;
        }
    }
}
