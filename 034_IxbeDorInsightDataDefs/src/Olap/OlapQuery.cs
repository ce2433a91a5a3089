/*
 * Lets OlapExpression subclasses act as ISQLQuery. The connection info is wrapped in a
 * QueryEnvironment, and the text is produced through the ISQLCodeContainer GetSQL.
 */
using System;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataDefs.Olap
{
    public abstract class OlapQuery : OlapExpression, ISQLQuery
    {
        string ISQLQuery.GetSQL(ConnectionInformation connectionInfo)
        {
            if (connectionInfo == null)
                throw new ArgumentNullException("connectionInfo");

            // The second argument is passed as false.
            var queryEnvironment = new QueryEnvironment(connectionInfo, false);
            ISQLCodeContainer queryCodeContainer = this;
            return queryCodeContainer.GetSQL(queryEnvironment);
        }
    }
}
