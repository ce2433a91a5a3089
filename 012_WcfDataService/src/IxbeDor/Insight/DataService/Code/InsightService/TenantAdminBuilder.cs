/*
 * Supplies the tenants' administrator to the UserBuilder base. Login only asks
 * ServiceProvider.TryGetTenantsAdmin to accept the request parameters and sets an empty role list.
 * The identity, admin flag, empty tenant id, password-change right and display values are fixed.
 * Its projects are collected from each tenant's own storage, and its properties and themes are
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
    internal class TenantAdminBuilder : UserBuilder
    {
        internal TenantAdminBuilder(InsightServiceProvider serviceProvider, ParametersDictionary parameters)
            : base(serviceProvider, parameters)
        {
        }

        protected override void Login()
        {
            // Roles are set before the check, so they stay empty even when the check fails.
            Roles = Sequence.EmptyReadOnlyList<Role>();
            User datasetOwner;
            if (!ServiceProvider.TryGetTenantsAdmin(Parameters, out datasetOwner))
            {
                throw new Exception("Login failed.");
            }
        }

        protected override string GetUserId()
        {
            // A constant id, separate from the Insight admin's, used for every tenants-admin
            // login.
            return "{0707A12A-F458-4d9a-B006-2DF90707A12A}";
        }

        protected override bool GetIsAdmin()
        {
            return true;
        }


        protected override string GetTenantId()
        {
            // An empty tenant id, because this user is not bound to any single tenant.
            return "";
        }

        protected override bool GetCanCahngePassword()
        {
            return true;
        }

        protected override LoginDataMap GetUserProperties(User user)
        {
            return new LoginDataMap { };
        }


        protected override IEnumerable<DashboardTheme> GetThemes(User user)
        {
            return Enumerable.Empty<DashboardTheme>();
        }

        protected override IEnumerable<KeyValuePair<string, string>> GetUserParameters()
        {
            return new Dictionary<string, string>
                   {
                       {"DisplayName", "MTAdmin"},
                       {"Login", "MTAdmin"},
                   };
        }

        protected override IEnumerable<ProjectDefinition> GetUserProjects(User user)
        {
            // The query is deferred, so storages are opened only when the result is enumerated.
            // For example, two tenants holding 3 and 2 project definitions yield 5 definitions in
            // tenant order.
            return ServiceProvider.GetAllTenants().Select(tenant => new {tenant, storage = ServiceProvider. GetStorage(tenant.TenantId)})
                .SelectMany(a => a.storage.GetAllDocuments<ProjectDefinition>(), (a, project) => project);
        }
    }
}
