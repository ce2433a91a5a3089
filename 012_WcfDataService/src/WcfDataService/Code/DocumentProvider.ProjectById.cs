using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code
{
    public partial class DocumentProvider
    {
        /// <summary>
        /// Definition of another of the session user's projects (its holder is opened as for the
        /// token's own project; a project the user lacks throws).
        /// </summary>
        public ProjectDefinition GetProject(ComponentToken token, Guid projectId)
        {
            return GetHolder(new ComponentToken(token.SessionId, projectId)).Project;
        }
    }
}
