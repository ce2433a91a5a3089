/*
 * Authorization policy that turns a login Session into WCF authorization-context data. When WCF
 * evaluates it, it stores the session under the Principal key and the session's User as the only
 * identity, which becomes ServiceSecurityContext.PrimaryIdentity; the AuthState kept in the
 * evaluation state makes this apply once.
 */
using IxbeDor.Insight.InsightDataBaseManager;
using System;
using System.Collections.Generic;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Security.Principal;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Creates a authorization session policy.
    /// </summary>
    internal sealed class SessionAuthorizationPolicy : IAuthorizationPolicy
    {
        public const string PrincipalKey = "Principal";
        public const string IdentitiesKey = "Identities";

        public SessionAuthorizationPolicy(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            Session = session;
            // A fresh GUID per instance gives each policy a unique Id.
            Id = Guid.NewGuid().ToString();
        }

        #region IAuthorizationComponent

        public string Id { get; private set; }
        public Session Session { get; private set; }

        #endregion

        #region IAuthorizationPolicy Members

        public ClaimSet Issuer
        {
            get { return ClaimSet.System; }
        }

        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            if (evaluationContext == null)
            {
                throw new ArgumentNullException("evaluationContext");
            }
            // WCF passes back the state object from a previous Evaluate call; on the first call it
            // is null, so a new unapplied state is used. Returning false on later calls tells WCF
            // this policy adds nothing more.
            AuthState authState = (state as AuthState) ?? new AuthState(false);
            if (!authState.Applied)
            {
                evaluationContext.Properties[PrincipalKey] = Session;
                evaluationContext.Properties[IdentitiesKey] = new List<IIdentity> { Session.User };
                state = new AuthState(true);
                return true;
            }
            return false;
        }

        #endregion

        public sealed class AuthState
        {
            public AuthState(bool applied)
            {
                Applied = applied;
            }

            public bool Applied { get; private set; }
        }
    }
}
