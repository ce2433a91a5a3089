/*
 * Holds the result of the administrator login: its status, credentials, session id, service key
 * and any error. CurrentLoginStatus starts as NotLogged, its zero value.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    using System;

    public class LoginStatus
    {
        public enum StatusEnum
        {
            NotLogged,
            Successful,
            LoginFail,
            SqlFail,
            Cancel,
            CancelAll,
            ChangeAuthDb
        }

        public ErrorStorage Error { get; set; }

        public StatusEnum CurrentLoginStatus { get; set; }

        public string Password { get; set; }

        public string Login { get; set; }

        public Guid SessionId { get; set; }

        public string ServiceKey { get; set; }
    }
}
