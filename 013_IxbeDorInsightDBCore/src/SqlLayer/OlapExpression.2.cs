using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Базовый класс для представляющий ссылку на выражение OLAP-системы.
    /// </summary>
    public abstract class OlapExpression : OlapCode, ISQLExpression
    {
        /// <summary>
        /// OLAP expressions never carry SQL parameters, so a fresh empty list is returned on every
        /// call.
        /// </summary>
        List<SQLParameter> ISQLExpression.GetParameters()
        {
            List<SQLParameter> parameters = new List<SQLParameter>();

            return parameters;
        }
    }
}
