/*
 * Holds English text for the login and password-change forms. The values are public mutable
 * fields, so an instance can be changed to replace the wording. Some entries overlap: ApplyBtn and
 * Apply hold the same text, while ConfirmPassword and ConfirmPasswordTitle differ.
 */
namespace Insight.DashboardSystem.Resources
{
    public class LoginControl
    {
        public string Username = "username";
        public string Password = "password";
        public string UsernameTitle = "Login:";
        public string PasswordTitle = "Password:";
        public string NewPasswordTitle = "New password:";
        public string ConfirmPasswordTitle = "Confirm:";
        public string ConfirmNewPassword = "confirm new password";
        public string NewPassword = "new password";
        public string ConfirmPassword = "Confirm password";
        public string Error = "Error";
        public string LoginBtn = "Log in";
        public string ApplyBtn = "Apply";
        public string Logo = "Logo";
        public string NewPasswordImage = "New password";
        /// <summary>
        /// These remaining entries are message texts rather than field labels.
        /// </summary>
        public string NewPasswordIsEmpty = "New password is empty";
        public string PasswordChanged = "Password has been changed successfully";
        public string PasswordDoNotMatch = "The passwords you typed do not match";
        public string PasswordExpired = "Your password has expired and must be changed";
        public string PasswordImage = "Password";
        public string Apply = "Apply";
    }
}
