using System;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// A password expiry under the enforced password policy (the new password must meet the
    /// policy). Its full name begins with PasswordExpiredException's, so a page looking for that
    /// name finds this one too.
    /// </summary>
    [Serializable]
    public class PasswordExpiredExceptionEPP : PasswordExpiredException
    {
    }
}
