/*
 * Resolves a DataSourceTable from a data source, given as a document or a DocumentReference, and a
 * table, given as a reference or a name string. Every parameter and every result is annotated
 * NotNull.
 */
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.Discovery.Common.Services
{
    public interface IDataSourcesHelper
    {
        [NotNull]
        DataSourceTable GetDataSourceTable([NotNull] DataSource dataSource, [NotNull] DocumentReference<DataSourceTable> table);
        [NotNull]
        DataSourceTable GetDataSourceTable([NotNull] DocumentReference<DataSource> dataSourceRef, [NotNull] string table);
        [NotNull]
        DataSourceTable GetDataSourceTable([NotNull] DocumentReference<DataSource> dataSource, [NotNull] DocumentReference<DataSourceTable> table);
    }
}
