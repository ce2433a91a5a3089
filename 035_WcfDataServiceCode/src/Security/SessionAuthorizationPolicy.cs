/*
 * Authorization policy that places a login session into a WCF evaluation context. On its first
 * evaluation it stores the session under "Principal" and the session's user as the only entry of
 * "Identities", from which WCF builds ServiceSecurityContext.PrimaryIdentity. AuthState, passed
 * back through the state argument, records that this has been done.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Claims;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.Security
{
    internal sealed class SessionAuthorizationPolicy : System.IdentityModel.Policy.IAuthorizationPolicy
    {
        public const String PrincipalKey = "Principal";
        public const String IdentitiesKey = "Identities";

        public sealed class AuthState
        {
            public AuthState(Boolean applied)
            {
                Applied = applied;
            }
            public Boolean Applied { get; private set; }
        }

        public SessionAuthorizationPolicy(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            Session = session;
            // A fresh GUID string per instance gives each policy a distinct Id.
            Id = Guid.NewGuid().ToString();
        }

        public String Id { get; private set; }

        public Session Session { get; private set; }
        #region Implementation of IAuthorizationComponent

        public ClaimSet Issuer
        {
            get { return ClaimSet.System; }
        }

        public Boolean Evaluate(System.IdentityModel.Policy.EvaluationContext evaluationContext, ref Object state)
        {
            if (evaluationContext == null)
            {
                throw new ArgumentNullException("evaluationContext");
            }
            AuthState authState = state as AuthState ?? new AuthState(false);

            // Returning true on the first pass tells WCF that evaluation is complete. A later call
            // sees Applied and returns false without touching the context again.
            if(!authState.Applied)
            {
                evaluationContext.Properties[PrincipalKey] = Session;
                evaluationContext.Properties[IdentitiesKey] = new List<System.Security.Principal.IIdentity> { Session.User };
                state = new AuthState(true);
                return true;
            }
            return false;
        }
                
        #endregion
    }
}
