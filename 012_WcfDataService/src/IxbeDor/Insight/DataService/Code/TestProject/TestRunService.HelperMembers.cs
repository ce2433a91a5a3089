using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore.SqlLayer;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    // Members the helper classes of TestRunService.HelperClasses read and no piece declares, under the names
    // they are read by: the session those statements run for, the task/arguments pair, the
    // statement factory's target table and its SET item.
    sealed partial class TestRunService
    {
        sealed class StatementSession
        {
            public ICollection<TestRunView> testRunViews;
            public LightConnectionContext connection;
            public Project project;
        }

        sealed class TaskPair<TItem, TArgs>
        {
            public readonly TItem item;
            public readonly TArgs args;

            public TaskPair(TItem item, TArgs args)
            {
                this.item = item;
                this.args = args;
            }
        }

        sealed partial class TestRunStatementFactory
        {
            static KeyValuePair<SqlColumn, ISqlExpression> SetColumn(ITypedExpression<SqlColumn> column, ISqlExpression value)
            {
                return new KeyValuePair<SqlColumn, ISqlExpression>(column.Expression, value);
            }
        }
    }
}
