/*
 * Login outcomes starting at Ok = 1, so Failed is 9 and NumberOfLoginExceeded is 10. The default
 * value 0 matches no member.
 */
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common.Login
{
    public enum ELoginResult
    {
        Ok = 1,
        DeployedArchetypeNotFound,
        UserNotFound,
        PasswordNotMatch,
        AvailableArchetypeNotFound,
        NotEnoughRight,
        LicenceNotFound,
        UserCanceled,
        Failed,
        NumberOfLoginExceeded
    }
}
