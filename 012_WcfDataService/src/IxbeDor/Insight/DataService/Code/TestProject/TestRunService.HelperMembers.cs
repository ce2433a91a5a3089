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
        sealed class wa
        {
            public ICollection<TestRunView> list;
            public LightConnectionContext dlf;
            public Project project;
        }

        sealed class ag<TItem, TArgs>
        {
            public readonly TItem item;
            public readonly TArgs args;

            public ag(TItem item, TArgs args)
            {
                this.item = item;
                this.args = args;
            }
        }

        sealed partial class TestRunStatementFactory
        {
            static KeyValuePair<SqlColumn, ISqlExpression> ana(ITypedExpression<SqlColumn> column, ISqlExpression value)
            {
                return new KeyValuePair<SqlColumn, ISqlExpression>(column.Expression, value);
            }
        }
    }
}
