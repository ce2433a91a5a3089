/*
 * Supplies the built-in administrator to the UserBuilder base: Login does no credential check and
 * takes roles from GetRoles with a null filter, while the user id and the admin flag are fixed
 * values.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
    internal class InsightAdminBuilder : UserBuilder
    {
        internal InsightAdminBuilder(InsightServiceProvider serviceProvider, ParametersDictionary parameters)
            : base(serviceProvider, parameters)
        {
        }

        protected override void Login()
        {
            // Passes null where InsightUserBuilder passes a predicate that filters roles by the
            // user's role ids.
            Roles = GetRoles(null);
        }

        protected override string GetUserId()
        {
            // Every admin login gets this same constant id; nothing is looked up in storage.
            return "{0707A12A-F458-4d9a-B006-2DF98FC0B246}";
        }

        protected override bool GetIsAdmin()
        {
            return true;
        }
    }
}
