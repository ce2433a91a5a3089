using System;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Thrown by the login when the user's password has expired and must be changed. Login pages
    /// look for this type's name in the fault message.
    /// </summary>
    [Serializable]
    public class PasswordExpiredException : Exception
    {
        public PasswordExpiredException()
            : base("The password has expired and must be changed.")
        {
        }
    }
}
