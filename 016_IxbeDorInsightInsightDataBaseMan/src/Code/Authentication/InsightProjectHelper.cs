/*
 * Restricts project definitions to those whose ProjectId passes the user's CheckProjectRight. The
 * check is added on top of the base filtering in FilterDocuments and again on the base GetAll
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.Authentication
{
	class InsightProjectHelper : BaseDocumentHelper<ProjectDefinition>
	{
		internal override IEnumerable<ProjectDefinition> FilterDocuments(User user, IEnumerable<ProjectDefinition> documents)
		{
		    return base.FilterDocuments(user, documents).Where(definition => user.CheckProjectRight(definition.ProjectId));
		}

		public override List<ProjectDefinition> GetAll(User user, InsightServiceCache cache)
		{
		    return base.GetAll(user, cache).Where(definition => user.CheckProjectRight(definition.ProjectId)).ToList();
		}
	}
}
