/*
 * Authenticates an ordinary Insight user from the request parameters and answers the UserBuilder
 * base's questions about that user. Login runs LoginInsightUser, which rejects an empty login,
 * applies the per-address rate limit, finds the user in Storage, compares the password, writes
 * each outcome to LoginLog and then enforces password expiry. The found user is kept in
 * InsightUser, and its role ids filter the roles. The password-change, policy and parameter
 * getters read InsightUser, so they need a successful Login first; GetUserId can also fall back to
 * a lookup by login.
 */
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DBCore;
using WcfDataService.Code.InsightService;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
    internal class InsightUserBuilder : UserBuilder
    {
        /// <summary>
        /// Assigned only when LoginInsightUser returns, so it stays null if any login check throws.
        /// </summary>
        private InsightUser InsightUser { get; set; }

        internal InsightUserBuilder(InsightServiceProvider serviceProvider, ParametersDictionary parameters)
            : base(serviceProvider, parameters)
        {
        }

        protected override void Login()
        {
            InsightUser = LoginInsightUser();
            // Keeps only roles whose Id appears in the user's UserRoles list.
            Roles = GetRoles(role => InsightUser.UserRoles.Contains(role.Id));
            // A correct password is still refused when none of the user's role ids match a known
            // role.
            if (Roles.Count == 0)
            {
                throw new Exception("Login failed. No roles found.");
            }
        }

        private InsightUser LoginInsightUser()
        {
            _logger.Debug("Check Insight users...");
            var login = Parameters.Login;


            if (string.IsNullOrEmpty(login))
            {
                throw new Exception("User with empty login is not found.");
            }

            // The rate limit applies only when a host address is known; with no address the check
            // is skipped, and later log entries get that empty or null ip.
            var ip = Parameters.UserHostAddress;
            if (!string.IsNullOrEmpty(ip))
            {
                // A blocked attempt is logged as a failure with the reason "Blocked" before the
                // exception stops the login.
                if (IxbeDor.Insight.InsightDataBaseManager.Authentication.LoginLog.Allow(Storage, login, ip) == false)
                {
                    IxbeDor.Insight.InsightDataBaseManager.Authentication.LoginLog.Log(Storage, login, ip, false, "Blocked");
                    throw new Exception("Unsuccessful login rate limit exceeded.");
                }
            }

            var find = InsightServiceProvider.FindUserByLogin(Storage, login);
            if (find == null)
            {
                // An unknown login and a wrong password both throw the same WrongPasswordException
                // message, so the caller cannot tell them apart; only the log text differs.
                IxbeDor.Insight.InsightDataBaseManager.Authentication.LoginLog.Log(Storage,login, ip, false, string.Format("The user '{0}', was not found.", login));
                throw new WrongPasswordException("Incorrect username/password combination.");
            }

            if (!LoginProvider.ComparePassword(Parameters.Password, find))
            {

                IxbeDor.Insight.InsightDataBaseManager.Authentication.LoginLog.Log(Storage, login, ip, false, "Incorrect username/password combination.");
                throw new WrongPasswordException("Incorrect username/password combination.");
            }

            // Success is logged before the expiry check, so an expired password produces a
            // "Correct" entry followed by a "Password has expired." failure entry.
            IxbeDor.Insight.InsightDataBaseManager.Authentication.LoginLog.Log(Storage,login, ip, true, "Correct");

            CheckPasswordExpiration(Storage, find, login, ip);
            _logger.Debug(string.Format("Insight user found. Name: {0}", find.Name));
            return find;
        }

        /// <summary>
        /// Adds the policy period to LastChangeTime and compares it with local DateTime.Now. For
        /// example, with the Week policy and a last change exactly 7 days ago, AddDays(7) equals
        /// now, the &lt;= test holds, and the login is refused as expired.
        /// </summary>
        private static void CheckPasswordExpiration(IDocumentStorage cache,  InsightUser insightUser, string login, string ip)
        {
            if (insightUser.PasswordChangeFrequency != EPasswordChangeFrequency.NoPolicy)
            {
                bool changeNeeded;
                switch (insightUser.PasswordChangeFrequency)
                {
                    case EPasswordChangeFrequency.Week:
                        changeNeeded = insightUser.LastChangeTime.AddDays(7) <= DateTime.Now;
                        break;
                    case EPasswordChangeFrequency.Month:
                        changeNeeded = insightUser.LastChangeTime.AddMonths(1) <= DateTime.Now;
                        break;
                    case EPasswordChangeFrequency.Quater:
                        changeNeeded = insightUser.LastChangeTime.AddMonths(3) <= DateTime.Now;
                        break;
                    case EPasswordChangeFrequency.Year:
                        changeNeeded = insightUser.LastChangeTime.AddYears(1) <= DateTime.Now;
                        break;
                    // Any frequency value other than the four handled periods and NoPolicy throws
                    // here.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (changeNeeded)
                {
                    IxbeDor.Insight.InsightDataBaseManager.Authentication.LoginLog.Log(cache,login, ip, false, "Password has expired.");
                    // Users under the enforced policy get the EPP variant of the exception, so
                    // callers can tell the two cases apart.
                    if (insightUser.EnforcePasswordPolicy)
                    {
                        throw new PasswordExpiredExceptionEPP();
                    }
                    throw new PasswordExpiredException();
                }
            }
        }

        protected override string GetUserId()
        {
            // After Login the cached user answers; before it, the id is looked up by login, and
            // null is returned when the login is empty or unknown.
            if (InsightUser != null)
            {
                return InsightUser.Id.ToString();
            }
            if (!string.IsNullOrEmpty(Parameters.Login))
            {
                var find = InsightServiceProvider.FindUserByLogin(Storage, Parameters.Login);
                return find == null ? (string)null : find.Id.ToString();
            }
            return (string) null;
        }

        protected override string GetPassword()
        {
            // The request's plain password goes through CryptoManager.Crypt before the base
            // receives it.
            return CryptoManager.Crypt(Parameters.Password);
        }

        /// <summary>
        /// This and the following getters dereference InsightUser, so they require Login to have
        /// completed successfully.
        /// </summary>
        protected override bool GetCanCahngePassword()
        {
            return InsightUser.CanChangePassword;
        }
        protected override bool GetEnforcePasswordPolicy()
        {
            return InsightUser.EnforcePasswordPolicy;
        }
        protected override IEnumerable<KeyValuePair<string, string>> GetUserParameters()
        {
            // These values come from the stored user record, not from the request parameters.
            return new Dictionary<string, string>
                   {
                       {"Login", InsightUser.Login},
                       {"DisplayName", InsightUser.Name},
                       {"EMail", InsightUser.EMail},
                   };
        }
    }
}
