/*
 * Base for query test steps. It keeps the query text and its list of parameters alongside the
 * step, exception and time passed to TestExecutionArgs. Only subclasses can set all of these at
 * once, through the protected constructor. Neither value is checked or copied, so null stays null
 * and the parameter list is shared with the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class QueryExecutionArgs : TestExecutionArgs
    {
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public QueryExecutionArgs()
        {
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "query")]
        [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "parameters")]
        protected QueryExecutionArgs(string query, List<ParameterContainer> parameters, string step, Exception exception, long time)
            : base(step, exception,time)
        {
            _query = query;
            _parameters = parameters;
        }



        private string _query;
        private List<ParameterContainer> _parameters;

        public string Query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
            }
        }
        public List<ParameterContainer> Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }
    }
}
