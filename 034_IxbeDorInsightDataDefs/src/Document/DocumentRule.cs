/*
 * Pairs an application type and an operation type with an optional validation delegate. Validate
 * runs that delegate and turns the message it returns into a pass or fail result.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Tenants;
using System;

namespace IxbeDor.Insight.DataDefs.Document
{
    public class DocumentRule
    {
        private readonly EApplicationType _applicationType;
        private readonly EOpeartionType _opeartionType;
        private Func<EApplicationType, EOpeartionType, User, bool, Tenant, string> _customValidate;

        public DocumentRule(EApplicationType applicationType, EOpeartionType opeartionType,
                            Func<EApplicationType, EOpeartionType, User, bool, Tenant, string> customValidate = null)
        {
            _applicationType = applicationType;
            _opeartionType = opeartionType;
            _customValidate = customValidate;
        }

        public EApplicationType ApplicationType
        {
            get { return _applicationType; }
        }

        public EOpeartionType OpeartionType
        {
            get { return _opeartionType; }
        }

        /// <summary>
        /// The caller's type and operation go straight to the delegate and are not compared with
        /// the stored ApplicationType or OpeartionType.
        /// </summary>
        public bool Validate(EApplicationType type, EOpeartionType operation, User user, bool isMultiTenantMode, Tenant tenant, out string errorMessage)
        {
            if (_customValidate != null)
            {
                errorMessage = _customValidate(type, operation, user, isMultiTenantMode, tenant);
                // A null or empty message means success. Any other text fails and comes back
                // through errorMessage.
                return String.IsNullOrEmpty(errorMessage);
            }

            // Without a delegate, every call passes with a null message.
            errorMessage = null;
            return true;
        }
    }
}
