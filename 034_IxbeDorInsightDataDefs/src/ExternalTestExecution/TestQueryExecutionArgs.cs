/*
 * Test steps that run a query. TestQueryExecutionArgs adds an ETestResult and renders the query,
 * each parameter's name, value and type, the execution time, and then the base HTML. ToString
 * returns the step text, and Equals compares the query text before the base check.
 * BeginExecuteQuery marks the start of a query with an empty step, no exception and zero time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class TestQueryExecutionArgs : QueryExecutionArgs
	{
		[SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
		[SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public TestQueryExecutionArgs()
		{
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "query")]
		[SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "parameters")]
		public TestQueryExecutionArgs(string step, Exception ex, string query, List<ParameterContainer> parameters, ETestResult result, long time)
			: base(query, parameters, step, ex,time)
		{
			_result = result;
		}

		public TestQueryExecutionArgs(string step, Exception ex, string query, List<ParameterContainer> parameters, ETestResult result, long time, bool isProgress)
			: this(step, ex, query, parameters, result, time)
		{
			// IsProgress is set after the full constructor has run.
			IsProgress = isProgress;
		}

		public ETestResult Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}
		private ETestResult _result;

		public override string ToHTMLRepresentation()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("{1} = <Pre>{0}</pre><br> {2}: <br>",
				ConvertToHTML(Query), Resource.Query, Resource.Parameters);
			// Parameters must be non-null; an empty list leaves only the header. Each parameter
			// gives a line such as "Name= p1, Value=5, Type=Int32<br>" with the resource labels.
			foreach (ParameterContainer container in Parameters)
			{
				builder.AppendFormat("{4}= {0}, {5}={1}, {6}={2}{3}",
					container.Name, container.Value, container.Type, "<br>",
					Resource.Name, Resource.Value, Resource.Type);
			}
            // Time is treated as ticks and shown as a TimeSpan.
            builder.AppendFormat("{1}={0}<br>", new TimeSpan(Time),Resource.ExecutionTime);
            builder.Append(base.ToHTMLRepresentation());
			return builder.ToString();
		}

		public override string ToString()
		{
			// Uses the step text as the display string, for example in lists.
			return Step;
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override bool Equals(object obj)
		{
			TestQueryExecutionArgs args = obj as TestQueryExecutionArgs;
			if (args != null)
			{
				// Query on this instance must be non-null; a null Query on the other side gives
				// false.
				return Query.Equals(args.Query) && base.Equals(obj);
			}
			return base.Equals(obj);
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		public override int GetHashCode()
		{
            return base.GetHashCode();
		}
	}

    public class BeginExecuteQuery : QueryExecutionArgs
    {
        public BeginExecuteQuery()
        {
            
        }
        /// <summary>
        /// Uses an empty step, no exception and zero time, because only the query and its
        /// parameters are known at this point.
        /// </summary>
        public BeginExecuteQuery(string query, List<ParameterContainer> parameters)
            : base(query,parameters,"",null,0)
        {
            
        }
    }

}
