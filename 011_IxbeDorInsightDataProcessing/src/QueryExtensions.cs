/*
 * Extension methods that build SQL query pieces for metric reading and decide how metrics and
 * records may be combined, grouped and filtered. Aggregation helpers turn a metric's kind and
 * aggregation settings into a GroupingResult, a result expression plus an optional weight, and
 * insert it into a select. Interval helpers reshape a MetricResultKey's time range step by step
 * through history shift, summary type, moving average and database grain. Condition helpers
 * produce flat operand arrays or expressions for null-aware equality, EXISTS filters and rectangle
 * tests. The IsInternal, IsManaged and IsEditable families recurse through mapping sources into
 * parent records and metrics, and the connection helpers compare connection strings and round-trip
 * ConnectionInformation through one lazily created XmlSerializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;
using static IxbeDor.Insight.DataProcessing.SqlExtensions;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Contains extension methods for query processing.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Extension methods are static methods that are invoked using instance-method syntax. Their first parameter specifies which type the method operates on. In this case, the first parameter specifies the type being extended.
	/// </para>
	/// <para>
	/// For more information, see:
	/// <see href="http://msdn.microsoft.com/en-us/library/bb384936.aspx">Extension Methods</see> 
	/// and <see href="http://msdn.microsoft.com/en-us/vcsharp/aa336819.aspx">Extension Methods Explained (C# Programming Guide)</see>.
	/// </para>
	/// </remarks>
	[SuppressMessage("Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Personal preference.")]
	public static class QueryExtensions
	{
		#region Fields

		/// <summary>
		/// Microsoft SQL Server database name.
		/// </summary>
		public const string MsSqlServerDatabase = "MS SQL Server";
		/// <summary>
		/// Microsoft SQL Server provider name.
		/// </summary>
		public const string MsSqlServerProvider = "sql";
		/// <summary>
		/// Provider names matched against ConnectionInformation.ProviderName in
		/// GetConnectionStringBuilder, together with MsSqlServerProvider and the literal "cn".
		/// </summary>
		private const string OdbcProviderName = "odbc";
		private const string OledbProviderName = "oledb";
		/// <summary>
		/// One generator shared by every GenerateTableName call for the life of the process; its
		/// arguments are passed to DbStringName as they stand.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Incorrect warning.")]
		private static IxbeDor.Insight.DBCore.UniqueDbNameGenerator UniqueTableNameGenerator { get; } = DbStringName.CreateUniqueDbNameGenerator("_", 5);
		/// <summary>
		/// Connection-string key forced to true on MySQL builders, both before two connections are
		/// compared in CanMakeSingleQuery and when AllowUserVariablesInMySql rewrites a connection.
		/// </summary>
		[SuppressMessage("Performance", "CA1802:Use literals where appropriate", Justification = "Extensibility.")]
		private static readonly string MySqlAllowUserVariablesKey = @"AllowUserVariables";

		#endregion
		#region Methods

		/// <summary>
		/// Generates new table name.
		/// </summary>
		/// <param name="databaseType">
		/// The database type. The naming rules vary depending on the type.
		/// <see cref="EDatabaseType"/> structure suggests several predefined database types.
		/// </param>
		/// <param name="prefix">
		/// The table name prefix (an object that will be converted using <see cref="object.ToString()"/> method).
		/// The default value is an empty string.
		/// </param>
		/// <returns>
		/// New table name.
		/// </returns>
		[SuppressMessage("Performance", "CA1802:Use literals where appropriate", Justification = "Extensibility.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "It is discarded object.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Incorrect warning.")]
		public static string GenerateTableName(this EDatabaseType databaseType, object prefix = null)
		{
			// Delegates to the shared generator, so names for every database type and prefix come
			// from that one instance.
			return UniqueTableNameGenerator.GetName(databaseType, prefix);
		}
		/// <summary>
		/// Takes the database type from the reader's deploy source, so the name follows the naming
		/// rules of the database the query runs on.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Incorrect warning.")]
		internal static string GenerateTableName(this ReaderParameters parameters, object prefix = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return GenerateTableName(parameters.SourceId.DeployDatabaseType, prefix);
		}
		/// <summary>
		/// Returns a fresh generator on each call, so numbering started by one caller is
		/// independent of another's.
		/// </summary>
		[SuppressMessage("Naming", "CA1720:Identifiers should not contain type names", Justification = "Internal method.")]
		internal static DBCore.NameGenerator ColumnNameGenerator()
		{
			return DbStringName.CreateNameGenerator(null, null, null, 0, null, 1, false);
		}

		/// <summary>
		/// Creates new SQL expression object representing a reference to this SQL expression.
		/// </summary>
		/// <param name="expression"> This SQL expression; or <see langword="null"/>. </param>
		/// <param name="owner"><para> Owner of this SQL expression (<see cref="SqlReference.Source"/>); or <see langword="null"/>. </para></param>
		/// <returns> 
		/// <para> New SQL expression object; or <see langword="null"/>. </para>
		/// When <paramref name="expression"/> is <see langword="null"/> then this method returns <see langword="null"/>.
		/// </returns>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is possible pass null argument.")]
		public static SqlReference Reference(this ISqlCode expression, ISqlCode owner = null)
		{
			return new SqlReference(expression, owner);
		}

		/// <summary>
		/// Adds to a wrapping select a column that reads the expression from the select it wraps,
		/// and returns that column typed as the expression.
		/// </summary>
		internal static ITypedExpression<ISqlExpression> CreateAndAddColumn(this SqlSelect select, ITypedExpression<ISqlExpression> expression, SqlSelect source)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The expression is first aliased through source, so the new column reads it by
			// reference from the wrapped select; the returned typed column is that alias, not the
			// original expression, so later steps keep addressing the outer level.
			var column = expression.Alias(source);
			select.AddColumn(column.Expression);
			return column;
		}

		/// <summary>
		/// Row counting is offered only on the first page of a non-empty paging request, and only
		/// when the mode suits the database; a second page returns false whatever the mode.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static bool IsCalculateRowCountSupported(this PagingOptions paging, CalculateRowCountMode mode, EDatabaseType? databaseType = null)
		{
			bool HasPaging()
			{
				if (paging.IsEmpty)
					return false;
				if (!paging.IsFirst)
					return false;
				if (!IsCalculateRowCountSupported(mode, databaseType))
					return false;
				return true;
			}

			return HasPaging();
		}
		/// <summary>
		/// With no known type, SQL Server, Azure or PostgreSQL, any mode other than the default is
		/// accepted; every other database accepts only CustomQuery. So MySql5 with a non-default,
		/// non-custom mode gives false, while SQL Server with the same mode gives true.
		/// </summary>
		private static bool IsCalculateRowCountSupported(CalculateRowCountMode mode, EDatabaseType? databaseType)
		{
			bool HasDatabaseSupport()
			{
				switch (databaseType)
				{
					case null:
					case EDatabaseType.MS_SQL_Server:
					case EDatabaseType.MicrosoftAzure:
					// Azure is not supported formally, but it is SQL Server with few bugs.
					case EDatabaseType.PostgreSQL:
						return true;
				}
				return false;
			}
			if (HasDatabaseSupport())
				return mode != default(CalculateRowCountMode);
			return mode == CalculateRowCountMode.CustomQuery;
		}
		/// <summary>
		/// Geo queries never get a row count; otherwise the check passes to the paging options,
		/// with the deploy database type used when no type is given.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static bool IsCalculateRowCountSupported(this ReaderParameters parameters, EDatabaseType? databaseType = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			bool HasPaging()
			{
				if (parameters.GeoParameters != null)
					return false;
				return parameters.Paging.IsCalculateRowCountSupported(parameters.CalculateRowCountMode, databaseType ?? parameters.SourceId.DeployDatabaseType);
			}

			return HasPaging();
		}
		/// <summary>
		/// Builds SUM(value * weight) / NULLIF(SUM(weight), 0) as a nullable float. For values 2
		/// and 4 with weights 1 and 3 this gives (2 + 12) / 4 = 3.5; when the weights sum to zero,
		/// NULLIF turns the divisor into NULL, so the group yields NULL instead of a division
		/// error.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Internal method.")]
		public static ITypedExpression<ISqlExpression> GroupWeightedResult(
			ITypedExpression<ISqlExpression> value,
			ITypedExpression<ISqlExpression> weight)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			if (weight == null)
				throw new ArgumentNullException(nameof(weight));

			// When neither side is already a float, the value is cast to float first so the SQL
			// arithmetic is not integer division, which would drop the fraction (14 / 4 would give
			// 3).
			ISqlExpression CreateValue()
			{
				if (value.Type.Kind == ETypeKind.Float || weight.Type.Kind == ETypeKind.Float)
					return value.Expression;
				return value.AsType(MetadataType.Get(ETypeKind.Float, value.Type.IsNullable));
			}

			var valueColumn = CreateValue();
			var result = SqlExtensions.Math(new ISqlOperand[] { valueColumn, SqlOperator.Multiply, CreateWeight() }).Sum();
			// The weight expression goes into both the numerator and the denominator, so the same
			// expression object appears twice in the tree.
			var resultWeight = CreateWeight().Sum().NullIf(Zero);

			var operands = new ISqlOperand[]
							{
								result,
								SqlOperator.Divide,
								resultWeight,
							};
			var target = MetadataType.NullableFloat;
			return SqlExtensions.Math(operands).Typed(target);

			ISqlExpression CreateWeight()
			{
				return weight.Expression;
			}
		}
		/// <summary>
		/// Sums the weight and keeps its type, giving the combined weight that sits beside a
		/// weighted average in a GroupingResult.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ITypedExpression<ISqlExpression> GroupWeightedWeight(ITypedExpression<ISqlExpression> weight)
		{
			if (weight == null)
				throw new ArgumentNullException(nameof(weight));

			var expression = weight.Expression.Sum();
			return expression.Typed(weight.Type);
		}
		/// <summary>
		/// Returns a result and weight pair. With a weight it is the weighted average and
		/// SUM(weight); without one it is AVG(value) and COUNT(value) typed as nullable int, so the
		/// number of non-null values serves as the weight of each average.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Analyzer issue.")]
		internal static GroupingResult GroupAverage(this ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> weight = null)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			ITypedExpression<ISqlExpression> result;
			ITypedExpression<ISqlExpression> resultWeight;
			if (weight != null)
			{
				result = GroupWeightedResult(value, weight);
				resultWeight = GroupWeightedWeight(weight);
			}
			else
			{
				result = value.Expression.Average().Typed(value.Type);
				resultWeight = value.Expression.Count().Typed(MetadataType.NullableInt);
			}
			return
				new GroupingResult(
					result: result,
					weight: resultWeight);
		}

		/// <summary>
		/// Maps an aggregation kind to the SQL aggregate used when grouping. Only Average produces
		/// a weight column; every other kind returns a lone result typed like the value.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static GroupingResult GroupResult(this AggregationKind? aggregation, ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> weight = null)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			switch (aggregation)
			{
				case AggregationKind.Max:
					return
						new GroupingResult(
							result: value.Expression.Max().Typed(value.Type));

				case AggregationKind.Average:
					return GroupAverage(value, weight);

				// StdDev and Median leave the switch and end in MIN, the same as a null kind or
				// any kind not listed.
				case AggregationKind.StdDev:
				case AggregationKind.Median:
					break;

				// Every counting kind is grouped with SUM of the value as it stands, not with
				// COUNT, so counts already held in the value add up across the rows of a group.
				case AggregationKind.Count:
				case AggregationKind.CountAll:
				case AggregationKind.CountDistinct:
				case AggregationKind.Sum:
					return
						new GroupingResult(
							result: value.Expression.Sum().Typed(value.Type));

			}

			return
				new GroupingResult(
					result: value.Expression.Min().Typed(value.Type));
		}

		/// <summary>
		/// A record is internal when its events are saved to the repository. On-demand records
		/// depend on their mapping sources, and an unknown saving mode throws with the record's
		/// name and id.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("ReSharper", "ImplicitlyCapturedClosure", Justification = "Internal method.")]
		public static bool IsInternal(this RecordDocument value, ConnectionInformation deploy)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			switch (value.SaveEventToRepository)
			{
				case EEventSavingMode.DontSave:
					return false;

				case EEventSavingMode.Overwrite:
				case EEventSavingMode.Save:
					return true;

				case EEventSavingMode.OnDemand:
					return ((IDBMappingDocument)value).IsInternal(deploy);

				default:
					throw new InvalidOperationException(string.Format("Unexpected SaveEventToRepository = {0} on record \"{1}\" ({2}).", value.SaveEventToRepository, value.Name, value.Id));
			}
		}
		/// <summary>
		/// Decides by metric kind: saved standard and process metrics are always internal, OLAP
		/// never, on-demand standard and auto metrics follow their mapping sources, and any other
		/// kind throws.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("ReSharper", "ImplicitlyCapturedClosure", Justification = "Internal method.")]
		public static bool IsInternal(this Metric value, ConnectionInformation deploy)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			MetricKind kind = value.Kind();
			switch (kind)
			{
				case MetricKind.StandardOnDemand:
				case MetricKind.AutoMetric:
					return ((IDBMappingDocument)value).IsInternal(deploy);

				case MetricKind.StandardSaved:
				case MetricKind.ProcessOnDemand:
					return true;

				// A derived metric is internal only when every metric its statement refers to is
				// internal; a statement that refers to no metric gives true, since All holds on an
				// empty sequence.
				case MetricKind.Derived:
					var derived = (DerivedMetric)value;
					var collector = new AnotherKpiCollectorVisitor();
					collector.Visit(derived.Statement);
					return collector.Operands.All(item => item.Metric.Document.IsInternal(deploy));

				case MetricKind.Olap:
					return false;

				default:
					throw MetricExtensions.UnsupportedKind(kind, value);
			}
		}

		/// <summary>
		/// One internal mapping source is enough; a document with no sources is not internal.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("ReSharper", "ImplicitlyCapturedClosure", Justification = "Internal method.")]
		internal static bool IsInternal(this IDBMappingDocument value, ConnectionInformation deploy)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			return value.MappingSources().Any(item => item.IsInternal(deploy));
		}
		/// <summary>
		/// A direct data source is internal when its connection equals the deploy connection, and
		/// never when deploy is null. Other sources defer to the document they come from, recursing
		/// into the record, metric or pool-template checks; translation tables and processes are
		/// always internal, and a missing or other parent is not.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static bool IsInternal(this DBMappingSourceBase value, ConnectionInformation deploy)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (value is DBMappingDataSource dataSource)
				return deploy != null && Equals(dataSource.DataSource?.Document?.Connection, deploy);

			var parent = value.SourceDocument?.Document;
			switch (parent)
			{
				case RecordDocument record:
					return record.IsInternal(deploy);

				case Metric item:
					return item.IsInternal(deploy);

				case MetricPool pool:
					return ((Metric)pool.Template).IsInternal(deploy);

				case TranslationTable _:
					return true;

				case DataDefs.Process.Process _:
					return true;
			}
			return false;
		}
		/// <summary>
		/// A document that stores data to the database is managed. One that does not is managed
		/// only when all its sources are, which includes having no sources at all.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsManaged(this IDBMappingDocument value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (value.StoreDataToDatabase == false)
				return value.MappingSources().All(item => item.IsManaged());
			return true;
		}

		/// <summary>
		/// Direct data sources are never managed. Otherwise the parent document decides: a mapping
		/// document directly, a metric pool through its template, and any other parent, or none,
		/// gives false.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static bool IsManaged(this DBMappingSourceBase value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (value is DBMappingDataSource)
				return false;

			var parent = value.SourceDocument?.Document;
			if (parent == null)
				return false;

			var managed = (parent as IDBMappingDocument) ?? (parent as MetricPool)?.Template;
			return managed?.IsManaged() == true;
		}

		/// <summary>
		/// Follows the same saving-mode split as IsInternal, but saved records also need CanEdit to
		/// allow it.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static bool IsEditable(this RecordDocument value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			switch (value.SaveEventToRepository)
			{
				case EEventSavingMode.DontSave:
					return false;

				case EEventSavingMode.Overwrite:
				case EEventSavingMode.Save:
					return value.CanEdit();

				case EEventSavingMode.OnDemand:
					return ((IDBMappingDocument)value).IsEditable();

				default:
					throw new InvalidOperationException(string.Format("Unexpected SaveEventToRepository = {0} on record \"{1}\" ({2}).", value.SaveEventToRepository, value.Name, value.Id));
			}
		}
		/// <summary>
		/// Only on-demand standard and process metrics can be edited through their sources, and
		/// derived metrics when every referenced metric can be; saved, OLAP and auto metrics never
		/// can.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static bool IsEditable(this Metric value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			var kind = value.Kind();
			switch (kind)
			{
				case MetricKind.StandardOnDemand:
				case MetricKind.ProcessOnDemand:
					return ((IDBMappingDocument)value).IsEditable();

				case MetricKind.StandardSaved:
					return false;

				case MetricKind.Derived:
					var derived = (DerivedMetric)value;
					var collector = new AnotherKpiCollectorVisitor();
					collector.Visit(derived.Statement);
					return collector.Operands.All(item => item.Metric.Document.IsEditable());

				case MetricKind.Olap:
					return false;

				case MetricKind.AutoMetric:
					return false;

				default:
					throw MetricExtensions.UnsupportedKind(kind, value);
			}
		}

		/// <summary>
		/// True when any mapping source is editable; with no sources it is false.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("ReSharper", "ImplicitlyCapturedClosure", Justification = "Internal method.")]
		private static bool IsEditable(this IDBMappingDocument value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			return value.MappingSources().Any(item => item.IsEditable());
		}
		/// <summary>
		/// Only sources whose parent is a record or a metric can be editable, by recursing into
		/// that parent; other parents, and a missing one, give false.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static bool IsEditable(this DBMappingSourceBase value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			var parent = value.SourceDocument?.Document;
			switch (parent)
			{
				case RecordDocument record:
					return record.IsEditable();

				case Metric item:
					return item.IsEditable();
			}
			return false;
		}

		/// <summary>
		/// Decides whether data from two connections can be read in one query. Identical
		/// connections pass at once; otherwise both must share database type, schema use and proxy
		/// use on a supported database, then have matching connection keys or connection strings
		/// that match once the database name is ignored; finally the query, if one is given, must
		/// hold no direct expression.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Exception.")]
		public static bool CanMakeSingleQuery(this ConnectionInformation first, ConnectionInformation second, ISqlQuery query = null)
		{
			// Azure passes this test, but the later switch compares connection strings only for
			// SQL Server and MySQL, so two unequal Azure connections end in false there.
			bool HasDatabaseSupport(ConnectionInformation information)
			{
				switch (information?.DatabaseType)
				{
					case EDatabaseType.MS_SQL_Server:
					case EDatabaseType.MySql5:
					case EDatabaseType.MicrosoftAzure: // Azure is not supported formally, but it is SQL Server with few bugs.
						return true;
				}
				return false;
			}

			if (first == null)
				throw new ArgumentNullException(nameof(first));
			if (second == null)
				throw new ArgumentNullException(nameof(second));

			if (first.Equals(second))
				return true;

			if (first.DatabaseType != second.DatabaseType ||
				first.UseSchema != second.UseSchema ||
				first.UseProxy != second.UseProxy ||
				!HasDatabaseSupport(first))
			{
				return false;
			}

			// When either side has a connection key, the keys alone decide and the strings are not
			// parsed; one key set and the other empty gives false.
			if (!string.IsNullOrEmpty(first.ConnectionKey) || !string.IsNullOrEmpty(second.ConnectionKey))
			{
				return first.ConnectionKey == second.ConnectionKey;
			}

			var firstBuilder = GetConnectionStringBuilder(first);
			var secondBuilder = GetConnectionStringBuilder(second);
			// Providers outside the known names yield no builder, and then the connections are
			// treated as different.
			if (firstBuilder == null || secondBuilder == null)
				return false;

			// The database name is overwritten with the same placeholder on both sides, so two
			// catalogs on one server compare equal. For MySQL the user-variables flag is also
			// forced on both, so a difference in that flag alone does not split the query.
			switch (first.DatabaseType)
			{
				case EDatabaseType.MS_SQL_Server:
					firstBuilder[@"Initial Catalog"] = @"DefaultDatabase";
					secondBuilder[@"Initial Catalog"] = @"DefaultDatabase";
					break;

				case EDatabaseType.MySql5:
					firstBuilder[@"Database"] = @"DefaultDatabase";
					secondBuilder[@"Database"] = @"DefaultDatabase";
					firstBuilder[MySqlAllowUserVariablesKey] = true;
					secondBuilder[MySqlAllowUserVariablesKey] = true;
					break;

				default:
					return false;
			}
			// EquivalentTo compares the parsed key and value pairs, so key order and spacing in
			// the original strings do not matter. A query that contains a direct expression still
			// forces separate queries.
			return firstBuilder.EquivalentTo(secondBuilder) &&
				   (query == null || !DirectExpressionFinder.Find(query));
		}
		/// <summary>
		/// Accepts only MySQL connections. When the flag is missing or false, it returns a clone
		/// whose connection string has the flag set; when the flag is already true, the same
		/// instance comes back, so callers cannot assume they hold a copy.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Can be MySql only.")]
		public static ConnectionInformation AllowUserVariablesInMySql(ConnectionInformation connectionInformation)
		{
			if (connectionInformation == null)
				throw new ArgumentNullException(nameof(connectionInformation));
			if (connectionInformation.DatabaseType != EDatabaseType.MySql5)
				throw new ArgumentException(@"Connection database type is not MySql", nameof(connectionInformation));

			var builder = GetConnectionStringBuilder(connectionInformation);
			if (builder.TryGetValue(MySqlAllowUserVariablesKey, out var value) == false || (bool)value == false)
			{
				builder[MySqlAllowUserVariablesKey] = true;

				var result = connectionInformation.Clone();
				result.ConnectionString = builder.ConnectionString;
				return result;
			}
			return connectionInformation;
		}
		/// <summary>
		/// Parses the connection string with the builder that matches the provider name; an unknown
		/// provider returns null rather than throwing.
		/// </summary>
		private static DbConnectionStringBuilder GetConnectionStringBuilder(ConnectionInformation connectionInformation)
		{
			if (connectionInformation == null)
				throw new ArgumentNullException(nameof(connectionInformation));

			switch (connectionInformation.ProviderName)
			{
				case OdbcProviderName:
					return new OdbcConnectionStringBuilder(connectionInformation.ConnectionString);

				case OledbProviderName:
					return new OleDbConnectionStringBuilder(connectionInformation.ConnectionString);

				case "cn":
					return MySql_DBProvider.CreateStringBuilder(connectionInformation.ConnectionString);

				case MsSqlServerProvider:
					return new SqlConnectionStringBuilder(connectionInformation.ConnectionString);
			}
			return null;
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static SqlOrderByDirection ToOrderBy(this EDrillDownFillType fill)
		{
			switch (fill)
			{
				// Min (bottom) sorts ascending and Max (top) sorts descending. Any other fill adds
				// no sort direction.
				case EDrillDownFillType.Min:
					return SqlOrderByDirection.Ascending;
				case EDrillDownFillType.Max:
					return SqlOrderByDirection.Descending;
				default:
					return SqlOrderByDirection.None;
			}
		}
		/// <summary>
		/// Top keeps the largest values, so it sorts descending, and Bottom the smallest, so
		/// ascending; other filter types give no direction.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static SqlOrderByDirection ToOrderBy(this DrillDownFilterType filterType)
		{
			switch (filterType)
			{
				case DrillDownFilterType.Top:
					return SqlOrderByDirection.Descending;
				case DrillDownFilterType.Bottom:
					return SqlOrderByDirection.Ascending;
				default:
					return SqlOrderByDirection.None;
			}
		}
		/// <summary>
		/// Pairs the column with the direction from the fill type, so a fill other than Min or Max
		/// yields an order item with direction None.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is possible pass null argument.")]
		public static SqlOrderBy GetOrderBy(this ISqlExpression column, EDrillDownFillType fill)
		{
			return new SqlOrderBy(column, ToOrderBy(fill));
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static DbType ToDbType(this ETypeKind kind)
		{
			return TypeConversion.ConvertToDbType(kind);
		}
		/// <summary>
		/// Null stays null; otherwise the same conversion as the non-nullable overload.
		/// </summary>
		public static DbType? ToDbType(this ETypeKind? kind)
		{
			return kind?.ToDbType();
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsOnDemand(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return key.Metric.IsOnDemand();
		}
		/// <summary>
		/// A key is additive only when nothing makes its values depend on other rows or periods: no
		/// moving average, no delta or percent history, no summary type and no percentile rank.
		/// Past those checks the metric itself decides.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsAdditive(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.ApplyMovingAverage)
				return false;
			if (key.IsHistoryExtended())
				return false;
			if (key.SummaryType != null || key.IsPercentileRank)
				return false;
			return key.Metric.IsAdditive();
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsOthersSupported(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return key.Metric.IsOthersSupported();
		}
		/// <summary>
		/// A metric that is not storable always needs grouping; otherwise its dimension names and
		/// calculation interval are compared with the requested drilldowns.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsGroupingRequired(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (!(key.Metric is IStorableDocument metric))
				return true;

			var availableDimensions = key.Metric.Dimensions().Select(dimension => dimension.Key);

			var calculationInterval = metric.CalculationInterval();

			return IsGroupingRequired(key.DrillDowns, availableDimensions, calculationInterval);
		}

		/// <summary>
		/// Grouping is required when a timed drilldown's frequency is greater than the metric's
		/// interval, when there is no timed drilldown at all, or when some metric dimension is
		/// missing from the dimension drilldowns. With scopes A and B and drilldowns on time and A,
		/// dimension B is left over, so grouping is required. A Default frequency is rejected.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static bool IsGroupingRequired(this ICollection<ColumnDrillDown> drilldowns, IEnumerable<string> scopes, ETimeInterval frequency)
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));
			if (scopes == null)
				throw new ArgumentNullException(nameof(scopes));

			if (frequency == ETimeInterval.Default)
				throw new ArgumentOutOfRangeException(nameof(frequency), frequency, string.Empty);

			if (drilldowns.Any(item => item.Key.IsTimed && item.Key.Frequency > frequency))
				return true;

			if (!drilldowns.Any(item => item.Key.IsTimed))
				return true;

			var values = drilldowns.Where(item => item.Key.IsDimension).Select(item => item.Key.DimensionId);
			var except = scopes.Except(values);
			return except.Any();
		}

		/// <summary>
		/// Computes the grouping for the key's metric and inserts it at the front of the select's
		/// columns, the result first and then the weight if there is one.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static GroupingResult AddGroupResult(
			this MetricResultKey key,
			SqlSelect select,
			ITypedExpression<ISqlExpression> result,
			ITypedExpression<ISqlExpression> weight = null,
			bool byTime = false)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));

			var value = key.GroupResult(result, weight, byTime);
			value.ApplyGroupResult(select);
			return value;
		}
		/// <summary>
		/// Index may range from 0 to the column count, so inserting at the end is allowed. Existing
		/// columns shift right: with columns [d1, d2] and index 0, the list becomes [result,
		/// weight, d1, d2], or [result, d1, d2] without a weight.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static void ApplyGroupResult(this GroupingResult result, SqlSelect select, int index = 0)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));
			if (select == null)
				throw new ArgumentNullException(nameof(select));
			if (index < 0)
				throw new ArgumentOutOfRangeException(nameof(index), index, @"index < 0");

			if (index > select.Columns.Count)
				throw new ArgumentOutOfRangeException(nameof(index), index, @"index > select.Columns.Count");

			select.Columns.Insert(index, result.Result.Expression);
			if (result.Weight != null)
				select.Columns.Insert(index + 1, result.Weight.Expression);
		}
		/// <summary>
		/// Adds SUM(weight) &lt;&gt; 0 to HAVING, ANDed with any conditions already there, so
		/// groups whose weights sum to zero are dropped instead of producing a NULL weighted
		/// average.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static void AddHavingWeightSum(this SqlSelect select, ISqlExpression weight)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));
			if (weight == null)
				throw new ArgumentNullException(nameof(weight));

			select.Having.AndAdd(weight.Sum(), SqlOperator.NotEqual, Zero);
		}

		/// <summary>
		/// Passes byTime on to the metric overload, where only saved standard metrics use it.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static GroupingResult GroupResult(this MetricResultKey key, ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> weight = null, bool byTime = false)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			return key.Metric.GroupResult(value, weight, byTime);
		}
		/// <summary>
		/// Picks the aggregation kind from the metric and hands it to the kind-based overload. When
		/// no kind is found, the fallback depends on the metric: Max for on-demand standard and
		/// process metrics, Sum for saved ones, and no kind at all for derived metrics, which the
		/// kind-based overload turns into MIN.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Readability", "AV1535:Compare each item on a separate line", Justification = "Internal method.")]
		internal static GroupingResult GroupResult(this Metric metric, ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> weight = null, bool byTime = false)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			var kind = metric.Kind();
			switch (kind)
			{
				// On-demand standard metrics take the kind from the value option's transformation
				// function if there is one, else from the derived field's expression, else Max; a
				// kind that cannot be resolved also becomes Max.
				case MetricKind.StandardOnDemand:
					var standard = (StandardMetric)metric;
					var option = standard.Value();
					var transform = option.Transformation();
					var derived = option.DerivedField(standard);
					int aggregationKindValue;
					if (transform != null)
					{
						var aggregation = transform.SqlFunction.GetAggregationKind();
						aggregationKindValue = (int)(aggregation ?? AggregationKind.Max);
					}
					else if (derived.IsNullOrEmpty())
						aggregationKindValue = (int)AggregationKind.Max;
					else
					{
						var aggregation = derived.TransformationExpression.GetAggregationKind(standard);
						aggregationKindValue = (int)(aggregation ?? AggregationKind.Max);
					}
					return GroupResult((AggregationKind?)aggregationKindValue, value, weight);

				case MetricKind.StandardSaved:
					var saved = (StandardMetric)metric;
					var timeKind = saved.GetSpecialTimeAggregationKind();
					// When grouping by time, a saved metric must define a special time
					// aggregation; without one the call throws instead of falling back.
					if (byTime && timeKind == null)
						throw new InvalidOperationException($@"Time aggregation is not specified for case of Time Aggregation. Metric: {metric.ObjectId()}.");

					var aggregtionKind = byTime
							 ? timeKind.Value
							 : (saved.GetAggregationKind() ?? AggregationKind.Sum);
					return GroupResult((AggregationKind?)aggregtionKind, value, weight);

				case MetricKind.ProcessOnDemand:
					var custom = (ProcessMetric)metric;
					var processAggregation = custom.GetAggregationKind();
					return GroupResult((AggregationKind?)(int)(processAggregation ?? AggregationKind.Max), value, weight);

				case MetricKind.Derived:
					var aggregateType = default(AggregationKind?);
					return GroupResult(aggregateType, value, weight);

				// OLAP values come back as they are, with no aggregate and no weight.
				case MetricKind.Olap:
					return
						new GroupingResult(
							result: value);

				// Auto metrics use their own kind, which may be null and then ends in MIN.
				case MetricKind.AutoMetric:
					return GroupResult(((AutoMetric)metric).AggregationKind, value, weight);

				default:
					throw MetricExtensions.UnsupportedKind(kind, metric);
			}
		}

		/// <summary>
		/// Only the key's drilldowns, calendar options and interval go into the query; the metric
		/// plays no part.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static DateTimeValuesQuery BuildDateTimeValuesQuery(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return DateTimeValuesQuery.Build(key.DrillDowns, key.CalendarOptions, key.Interval);
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResult is record.")]
		internal static bool IsAdditive(this MetricResult result)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			return result.Key.IsAdditive();
		}
		/// <summary>
		/// Uses the result's own value and weight expressions, with byTime left false.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResult is record.")]
		internal static GroupingResult GroupResult(this MetricResult result)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			return result.Key.GroupResult(result.Result, result.Weight);
		}

		/// <summary>
		/// History counts as extended when it asks for a delta or a percent; a plain history period
		/// alone does not.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsExtended(this HistoryOptions history)
		{
			if (history == null)
				throw new ArgumentNullException(nameof(history));

			return history.Delta || history.Percent;
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsHistoryExtended(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return key.History != null && key.History.IsExtended();
		}

		/// <summary>
		/// No history means no shift and a null duration; otherwise the history period converted to
		/// a duration.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static DateTimeDuration TimeShift(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.History == null)
				return null;
			return key.History.Period.ToDuration();
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResult is record.")]
		internal static DateTimeDuration TimeShift(this MetricResult result)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			return result.Key.TimeShift();
		}

		/// <summary>
		/// Null when the parameters have no drilldown filter.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static ColumnScopeDrillDown DrillDownFilterDrillDown(this ReaderParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var filter = parameters.DrillDownFilter;
			return filter?.DrillDown;
		}
		/// <summary>
		/// Builds EXISTS (SELECT column FROM result table WHERE column = drilldown), using the
		/// column the result holds for the filter's drilldown; allowNulls makes two NULLs count as
		/// equal. With include false the test is negated, so rows that match the stored set are
		/// left out.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResult is record.")]
		internal static ISqlExpression BuildTopFilter(this DrillDownFilter filter, MetricResult result, ISqlExpression drilldown, bool allowNulls, bool include)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			var column = result.DrillDowns[filter.DrillDown];
			var condition = GetEqualsCondition(column.Expression, drilldown, allowNulls);
			var query =
				new SqlSelect(null, new ISqlExpression[] { column.Expression }, null, null, condition, null, null)
				{
					From = result.Table
				};
			return new SqlExists(query, include == false);
		}
		/// <summary>
		/// The same filter over an existing select: inner is referenced through query, so the
		/// condition compares the subquery's column with the outer expression, and the new select
		/// reads from query.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static ISqlExpression BuildTopFilter(this DrillDownFilter filter, SqlSelect query, ISqlExpression inner, ISqlExpression outer, bool allowNulls, bool include)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));
			if (query == null)
				throw new ArgumentNullException(nameof(query));
			if (inner == null)
				throw new ArgumentNullException(nameof(inner));
			if (outer == null)
				throw new ArgumentNullException(nameof(outer));

			var target = inner.Reference(query);
			var condition = GetEqualsCondition(target, outer, allowNulls);
			var result = new SqlSelect(query, new ISqlExpression[] { target }, null, null, condition, null, null);
			return new SqlExists(result, include == false);
		}
		/// <summary>
		/// Yields left = right OR left IS NULL AND right IS NULL as a flat operand list. Because
		/// SQL binds AND tighter than OR, this reads as equal values or both NULL; a NULL on only
		/// one side is no match.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static ISqlOperand[] GetNullableEquiJoinCoreCondition(ISqlExpression left, ISqlExpression right)
		{
			if (left == null)
				throw new ArgumentNullException(nameof(left));
			if (right == null)
				throw new ArgumentNullException(nameof(right));

			var result =
				new ISqlOperand[]
				{
					left,
					OpEqual,
					right,
					OpOr,
					left,
					OpIsNull,
					OpAnd,
					right,
					OpIsNull,
				};
			return result;
		}
		/// <summary>
		/// Wraps the core condition in brackets so the OR stays contained when the array is ANDed
		/// into a larger WHERE or ON. The result is two operands longer: an opening bracket at
		/// index 0, the core copied from index 1, and a closing bracket last.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static ISqlOperand[] GetNullableEquiJoinCondition(ISqlExpression left, ISqlExpression right)
		{
			var core = GetNullableEquiJoinCoreCondition(left, right);
			var result = new ISqlOperand[core.Length + 2];

			result[0] = OpLeftBracket;
			result[result.Length - 1] = OpRightBracket;

			Array.Copy(core, 0, result, 1, core.Length);
			return result;
		}
		/// <summary>
		/// Plain equality unless nullable is set, in which case the bracketed null-aware form is
		/// returned.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static ISqlOperand[] GetEqualsCondition(this ISqlExpression left, ISqlExpression right, bool nullable)
		{
			if (!nullable)
			{
				var condition =
					new ISqlOperand[]
					{
						left,
						OpEqual,
						right,
					};
				return condition;
			}
			return GetNullableEquiJoinCondition(left, right);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static ISqlExpression NullableEquiJoin(ISqlExpression left, ISqlExpression right)
		{
			var condition = GetNullableEquiJoinCoreCondition(left, right);
			return condition.Math(); // math is logical bracket
		}
		/// <summary>
		/// Returns the comparison as one expression rather than an operand array; the nullable form
		/// is the core condition grouped by Math.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static ISqlExpression MakeEquals(this ISqlExpression left, ISqlExpression right, bool nullable = false)
		{
			if (!nullable)
			{
				var condition =
					new ISqlOperand[]
					{
						left,
						OpEqual,
						right,
					}.Math();
				return condition;
			}
			return NullableEquiJoin(left, right);
		}

		/// <summary>
		/// Timed drilldowns always join with plain equality. Process drilldowns use the null-aware
		/// form when there are no parameters, and otherwise when the parameters apply process
		/// drilldown filters for that process and filter key. Other drilldowns use it only when the
		/// parameters allow nulls in dimension values.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static bool UseNullableEquiJoin(this DrillDownKey key, ReaderParameters parameters = null, ProcessFilterKey? processFilterKey = null)
		{
			if (key.IsTimed)
				return false;

			if (key.IsProcess)
			{
				if (parameters == null)
					return true;

				return parameters.IsApplyProcessDrilldownFiltersToDrilldownValues(
					key.ProcessId,
					processFilterKey?.Filters,
					processFilterKey?.ProcessFilters);
			}

			if (parameters == null)
				return false;

			return parameters.AllowNullsInDimensionValues;
		}

		/// <summary>
		/// Returns the supplied default, which is null unless given, when the collection has no
		/// item for the key.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static MetricResult GetItemOrDefault(this MetricResultCollection source, MetricResultKey key, MetricResult @default = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			return source.TryGetItem(key, out var value) ? value : @default;
		}

		/// <summary>
		/// True when every drilldown of the key has a column in the result; a key with no
		/// drilldowns gives true.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static bool IsCanBeAdditive(this MetricResult result)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			return result.Key.DrillDowns.All(item => result.DrillDowns.ContainsKey(item));
		}
		/// <summary>
		/// A result with a select counts that select's columns. Otherwise it counts one value
		/// column, one weight column when present and one per drilldown, so a weighted result with
		/// two drilldowns has 4.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		internal static int ColumnsCount(this MetricResult result)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			if (result.Query.Select != null)
				return result.Query.Select.Columns.Count;

			return 1 + (result.Weight == null ? 0 : 1) + result.DrillDowns.Count;
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResult is record.")]
		internal static DateTimeInterval Interval(this MetricResult result)
		{
			if (result == null)
				throw new ArgumentNullException(nameof(result));

			return result.Key.Interval;
		}
		/// <summary>
		/// A user-defined interval wins outright, and an infinite original one is returned as is.
		/// Otherwise the original interval is shifted back by the history period and then widened
		/// in a fixed order: summary type, moving average, then database grain. Each step starts
		/// from the previous step's output, so changing the order changes the From that each step
		/// sees.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static DateTimeInterval CalculateInterval(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.UserDefinedInterval != null)
				return key.UserDefinedInterval.Clone();
			if (key.OriginalInterval.IsInfinity())
				return key.OriginalInterval.Clone();

			// Starts from a clone rather than the key's own interval instance.
			var interval = key.OriginalInterval.Clone();
			interval -= key.TimeShift();

			interval = key.AdjustBySummaryType(interval);
			interval = AdjustMovingAverage(key, interval);
			interval = key.AdjustToTimeScale(interval);
			return interval;
		}
		/// <summary>
		/// Moves From so the interval covers the whole summary period. With a time drilldown, From
		/// goes back to the start of its own summary period; without one, From becomes the start of
		/// the period containing To, or one full period before To when To sits on a boundary. For
		/// MonthToDate with To on the first of a month, From becomes the first of the previous
		/// month; with To mid-month, the first of that month.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		private static DateTimeInterval AdjustBySummaryType(this MetricResultKey key, DateTimeInterval interval)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (interval == null)
				throw new ArgumentNullException(nameof(interval));

			// Unchanged without a summary type, and in the overlapped final case, which
			// AdjustToTimeScale checks separately.
			if (key.SummaryType == null || key.IsSummaryTypeOverlappedFinal())
				return interval;
			var isByTime = key.IsSummaryTypeByTime();
			var value = isByTime ? interval.From : interval.To;
			var summaryInterval = key.SummaryInterval();
			var nearestStart = IntervalStart(value, summaryInterval, key.CalendarOptions);
			var adjusted = isByTime || nearestStart < value ? nearestStart : value.AddInterval(summaryInterval, -1);
			return interval.ChangeFrom(adjusted);
		}
		/// <summary>
		/// Reaches back far enough to feed the first moving-average window. With a time drilldown,
		/// From moves back by MovingAverage - 1, since the first bucket supplies one of the values
		/// itself; without a time drilldown, From is set to To minus the whole window.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		private static DateTimeInterval AdjustMovingAverage(MetricResultKey key, DateTimeInterval interval)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (interval == null)
				throw new ArgumentNullException(nameof(interval));

			if (key.MovingAverage == null)
				return interval;

			var from =
				key.DrillDowns.Any(item => item is ColumnTimeDrillDown)
					? interval.From - (key.MovingAverage - 1)
					: interval.To - key.MovingAverage;

			return interval.ChangeFrom(from);
		}
		/// <summary>
		/// For metrics stored in the database, an interval shorter than one calculation interval is
		/// stretched back so From falls on the start of the period containing it. With a daily
		/// grain and a six-hour interval, From moves back to the start of that day; intervals of
		/// one grain or more are kept.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static DateTimeInterval AdjustToTimeScale(this MetricResultKey key, DateTimeInterval interval)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (interval == null)
				throw new ArgumentNullException(nameof(interval));

			// If it is not DID.
			if (!key.Metric.StoreDataToDatabase)
				return interval;

			var calculationInterval = key.Metric.CalculationInterval();

			// Adjust the interval if it is necessary.
			if (interval.From.AddInterval(calculationInterval, 1) <= interval.To)
				return interval;

			// The original Start that is out of database grain. 
			// Option A. It is need create virtual row for this time stamp.
			if (key.IsSummaryTypeOverlappedFinal())
			{
				// In the overlapped final case, a time drilldown frequency below the calculation
				// interval becomes the snapping period, so From lands on the start of that finer
				// period.
				var frequency = key.Frequency();
				if (frequency < calculationInterval && frequency != null)
					calculationInterval = frequency.Value;
			}

			var from = TimeIntervalUtils.IntervalStart(interval.From, calculationInterval, key.CalendarOptions.FirstDayOfWeek, null);
			return interval.ChangeFrom(from);
		}

		/// <summary>
		/// Passes the calendar's first day of week and year start to the shared utility, so weeks
		/// and years begin where the calendar says.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static DateTime IntervalStart(this DateTime date, ETimeInterval interval, CalendarOptions calendar = default)
		{
			return IxbeDor.Insight.Common.TypeUtils.TimeIntervalUtils.IntervalStart(date, interval, calendar.FirstDayOfWeek, calendar.YearStart);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static DateTime IntervalEnd(this DateTime date, ETimeInterval interval, CalendarOptions calendar = default)
		{
			return IxbeDor.Insight.Common.TypeUtils.TimeIntervalUtils.IntervalEnd(date, interval, calendar.FirstDayOfWeek, calendar.YearStart);
		}
		/// <summary>
		/// Covers one whole period, from the start of the period containing date to the start of
		/// the next. For Month1 and a mid-month date, it runs from that month's first day to the
		/// next month's first day.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static DateTimeInterval Interval(this DateTime date, ETimeInterval interval, CalendarOptions calendar = default)
		{
			var start = date.IntervalStart(interval, calendar);
			var end = start.AddInterval(interval, 1);
			return new DateTimeInterval(start, end);
		}

		/// <summary>
		/// A null or empty duration returns the same expression object; otherwise the duration's
		/// count of its interval type is added in SQL.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ISqlExpression Shift(this ISqlExpression expression, DateTimeDuration value)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			if (value == null || value.IsEmpty)
				return expression;

			return expression.DateAdd(value.IntervalType, value.IntervalCount);
		}
		/// <summary>
		/// Truncates the SQL time expression to the start of its scale period, using the calendar's
		/// settings.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ISqlExpression Measure(this ISqlExpression expression, ETimeInterval scale, CalendarOptions calendar = default)
		{
			return expression.IntervalStart(scale, calendar);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ISqlExpression Measure(this ISqlExpression expression, ETimeInterval scale, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
		{
			return SqlExtensions.IntervalStart(expression, scale, firstDayOfWeek, financialYearStart);
		}

		/// <summary>
		/// Uses the database's current date and time, typed as a nullable date-time.
		/// </summary>
		[SuppressMessage("Design", "CA2000:Dispose objects before losing scope", Justification = "False positive.")]
		public static ITypedExpression<ISqlExpression> GetDefaultTimeExpression()
		{
			return SqlExtensions.CurrentDateTime().Typed(MetadataType.NullableDateTime);
		}

		/// <summary>
		/// Each to-date summary type maps to the period it accumulates over; any other type throws.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ETimeInterval ToSummaryInterval(this ESummaryType summaryType)
		{
			switch (summaryType)
			{
				case ESummaryType.QuarterToDate:
					return ETimeInterval.Quarter1;

				case ESummaryType.MonthToDate:
					return ETimeInterval.Month1;

				case ESummaryType.YearToDate:
					return ETimeInterval.Year1;

				default:
					var message = $@"Unsupported summary type: {summaryType}.";
					throw new ArgumentOutOfRangeException(nameof(summaryType), summaryType, message);
			}
		}
		/// <summary>
		/// Throws when the key has no summary type, so callers check SummaryType first.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static ETimeInterval SummaryInterval(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.SummaryType == null)
				throw new InvalidOperationException("SummaryType does not specified.");
			return key.SummaryType.Value.ToSummaryInterval();
		}
		/// <summary>
		/// True only when a summary type is set and at least one time drilldown exists.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsSummaryTypeByTime(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return key.SummaryType != null && key.DrillDowns.OfType<ColumnTimeDrillDown>().Any();
		}
		/// <summary>
		/// True when the smallest time drilldown frequency equals the summary period, as with a
		/// MonthToDate result drilled down by Month1; no time drilldown gives false.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static bool IsSummaryTypeExact(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.SummaryType != null)
			{
				var k1 = key.Frequency();
				var k2 = key.SummaryInterval();
				return k1 == k2 &&
					   k1.HasValue;
			}
			return false;
		}
		/// <summary>
		/// Overlapped when any drilldown interval compares below the summary type's period; an
		/// empty list is not overlapped.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static bool IsSummaryTypeOverlapped(ESummaryType summaryType, IEnumerable<ETimeInterval> drilldowns)
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			var interval = summaryType.ToSummaryInterval();
			return drilldowns.Any(item => item < interval);
		}
		/// <summary>
		/// The same test on the time drilldowns of a column list; other drilldowns are ignored.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		internal static bool IsSummaryTypeOverlapped(ESummaryType summaryType, IEnumerable<ColumnDrillDown> drilldowns)
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			var interval = summaryType.ToSummaryInterval();
			return drilldowns.OfType<ColumnTimeDrillDown>().Any(item => item.Frequency < interval);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension")]
		internal static bool IsSummaryTypeOverlapped(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.SummaryType != null)
				return IsSummaryTypeOverlapped(key.SummaryType.Value, key.DrillDowns);
			return false;
		}
		/// <summary>
		/// Overlapping counts as final only when the summary type is not marked temporary.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static bool IsSummaryTypeOverlappedFinal(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return key.IsSummaryTypeTemporary == false && key.IsSummaryTypeOverlapped();
		}
		/// <summary>
		/// For a to-date summary with a time drilldown, builds a WHERE fragment that keeps, in
		/// every drilldown period, only the rows that fall before the point in their own period
		/// that matches the end of the requested interval. Nothing is built when there is no time
		/// drilldown or when the summary is overlapped.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static ISqlOperand[] GetSummaryTypeFilter(this MetricResultKey key, ISqlExpression time)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (time == null)
				throw new ArgumentNullException(nameof(time));

			if (!key.IsSummaryTypeByTime() || key.IsSummaryTypeOverlapped())
				return new ISqlOperand[0];

			 // Returns a SQL expression for the row's period start plus the offset of date inside
			 // its own period, or null when date sits exactly on a period start and no bound is
			 // needed.
			 ISqlExpression Get(DateTime date, ETimeInterval freq, ISqlExpression expression)
			 {
				 // Advances both the C# date and the SQL expression by the same whole count of one
				 // interval unit, counted from the current date towards date and rounded down; a
				 // count of zero or less leaves both unchanged.
				 var truncated = new Func<Tuple<DateTime, ISqlExpression>, ETimeInterval, Tuple<DateTime, ISqlExpression>>((value, interval) =>
				 {
					 var count = (int)TimeIntervalUtils.GetIntervalCount(value.Item1, date, interval, roundToLeft: true);
					 if (count <= 0)
						 return value;

					 var result = value.Item1.AddInterval(interval, count);
					 var expr = value.Item2.DateAdd(interval, count);
					 return Tuple.Create(result, expr);
				 });

				 var truncatedDate = date.IntervalStart(freq, key.CalendarOptions);
				 if (truncatedDate == date)
					 return null;

				 var boundOfSummaryType = expression.IntervalStart(freq, key.CalendarOptions);
				 var current = Tuple.Create(truncatedDate, boundOfSummaryType);
				 // The offset is matched in weeks, then days, then seconds. If date lies 10 days
				 // and 3 hours after its period start, the expression becomes period start + 1
				 // week + 3 days + 10800 seconds.
				 current = truncated(current, ETimeInterval.Week1);
				 current = truncated(current, ETimeInterval.Day1);
				 current = truncated(current, ETimeInterval.Second1);

				 return current.Item2;
			 }
			// Room for two comparisons of three operands and the And between them.
			var filter = new List<ISqlOperand>(7);
			// ReSharper disable once ImplicitlyCapturedClosure
			void Add(DateTime date, ETimeInterval freq, ISqlExpression expr, SqlOperator op)
			{
				var value = Get(date, freq, expr);
				if (value == null)
					return;

				// And goes only between comparisons, never in front of the first.
				if (filter.Any())
					filter.Add(SqlOperator.And);
				filter.Add(expr);
				filter.Add(op);
				filter.Add(value);
			}

			var end = key.Interval.To;
			var originalInterval = key.SummaryInterval();
			// Frequency has a value here, because IsSummaryTypeByTime required a time drilldown.
			var frequency = key.Frequency();

			// When the summary period compares below the drilldown frequency, a lower bound is
			// added as well; its reference point is the start of the summary period holding the
			// end, or one period earlier when the end is on a boundary.
			if (originalInterval < frequency) // May be we can get null.
			{
				var finish = end.IntervalStart(originalInterval, key.CalendarOptions);
				if (finish == end)
					finish = end.AddInterval(originalInterval, -1);
				Add(finish, frequency.Value, time, SqlOperator.GreaterOrEqual);
			}
			// The upper bound is strict, so a row exactly at the shifted point is left out.
			Add(end, frequency.Value, time, SqlOperator.Less);

			return filter.ToArray();
		}

		/// <summary>
		/// Requires a moving average and checks whether the drilldowns include its interval type.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static bool HasMovingAverageDrillDown(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			if (key.MovingAverage == null)
				throw new ArgumentException(@"key.MovingAverage == null", nameof(key));

			return key.DrillDowns.Contains(key.MovingAverage.IntervalType);
		}
		/// <summary>
		/// True when a time drilldown has exactly the given interval.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static bool IsMovingAverageTimed(IEnumerable<ColumnDrillDown> drilldowns, ETimeInterval interval)
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			return drilldowns.OfType<ColumnTimeDrillDown>().Any(item => item.Frequency == interval);
		}
		/// <summary>
		/// Allowed when the interval is not Default and no time drilldown compares below it.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static bool IsMovingAverageAllowed(IEnumerable<ColumnDrillDown> drilldowns, ETimeInterval interval)
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			return interval != ETimeInterval.Default && !drilldowns.OfType<ColumnTimeDrillDown>().Any(item => item.Frequency < interval);
		}
		/// <summary>
		/// Returns null when the value is missing, empty or not allowed for these drilldowns, so
		/// callers get either a usable window or nothing.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		internal static DateTimeDuration GetMovingAverage(this IEnumerable<ColumnDrillDown> drilldowns, DateTimeDuration value)
		{
			if (value.IsNullOrEmpty() || !IsMovingAverageAllowed(drilldowns, value.IntervalType))
				return null;
			return value;
		}

		/// <summary>
		/// A null column counts as having no translation.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Internal method.")]
		public static bool HasTranslation(this ReaderColumn column)
		{
			return column?.Translation != null;
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static bool HasTranslationTable(this ReaderColumn column)
		{
			return column?.Translation?.Source == TranslationSource.TranslationTable;
		}
		/// <summary>
		/// True only for a column with no object id that reads from a translation table.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static bool IsTranslationTable(this ColumnAggregation column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return column.ObjectId == default(ObjectId) && column.HasTranslationTable();
		}

		/// <summary>
		/// Yields COALESCE(translation, value), converted to the type that results from both, so
		/// the translated value is used where it exists and the raw value otherwise. When both
		/// sides are the same expression, it returns a shadow copy of value instead of a COALESCE
		/// of one expression with itself.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		internal static ITypedExpression<ISqlExpression> GetTranslatedValue(ITypedExpression<ISqlExpression> value, ITypedExpression<ISqlExpression> translation)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			if (translation == null)
				throw new ArgumentNullException(nameof(translation));

			if (ReferenceEquals(value.Expression, translation.Expression))
				return value.ShadowCopy(); // Direct expression.
										   // Data Type: To Implicit Conversion table. https://msdn.microsoft.com/en-gb/library/ms191530.aspx
			var type = MetadataType.ResultOf(translation.Type, value.Type);
			// ReSharper disable once PossibleMultipleEnumeration
			return
				new[]
				{
					translation.AsType(type),
					value.AsType(type)
				}
				.Coalesce()
				.Typed(type);
		}
		/// <summary>
		/// Both sides are referenced through the view's query before they are combined, so the
		/// expression reads the subquery's columns; the identity check runs on the unaliased pair.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static ITypedExpression<ISqlExpression> GetAliasedTranslatedValue(this ITranslationQuery<ISqlQuery> view)
		{
			if (view == null)
				throw new ArgumentNullException(nameof(view));

			var value = view.Value.Alias(view.Query);
			if (ReferenceEquals(view.Translation, view.Value))
				return value.ShadowCopy(); // Direct expression.

			var translation = view.Translation.Alias(view.Query);
			return GetTranslatedValue(value, translation);
		}
		/// <summary>
		/// An explicit value replaces the query's own value.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		internal static ITypedExpression<ISqlExpression> GetTranslatedValue(this ITranslationQuery<ISqlQuery> query, ITypedExpression<ISqlExpression> value = null)
		{
			return GetTranslatedValue(value ?? query?.Value, query?.Translation);
		}

		/// <summary>
		/// Items are added in a fixed order: value, translation, translated value, then named
		/// fields; names with no matching field are skipped without error.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method method.")]
		internal static SqlSelectBuilder Select(this ITranslationQuery<ISqlQuery> query, bool value = false, bool translation = false, bool translatedValue = false, params string[] names)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			var result = new SqlSelectBuilder { Source = query.Source };
			if (value)
				result.Items.Add(query.Value);
			if (translation)
				result.Items.Add(query.Translation);
			if (translatedValue)
			{
				var derived = GetTranslatedValue(query.Value, query.Translation);
				result.Items.Add(derived);
			}
			if (names != null)
			{
				var items = names.Select(item => new { name = item, field = query.Fields.GetValueOrDefault(item) }).Where(a => a.field != null).Select(a => a.field);
				result.Items.AddRange(items);
			}
			return result;
		}

		/// <summary>
		/// The select reads only the value from the query's source, and the drilldown collection
		/// maps the single drilldown to that same value.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Internal method.")]
		internal static DrillDownsQuery<SqlSelect> CreateQuery(this ITranslationQuery<ISqlQuery> query, ColumnDrillDown drilldown)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));
			if (drilldown == null)
				throw new ArgumentNullException(nameof(drilldown));

			var value = new SqlSelect(query.Source, new ISqlExpression[] { query.Value.Expression }, null, null, null, null, null);
			var drilldowns = DrillDownCollections.Single(drilldown, query.Value.AsSimple());
			return new DrillDownsQuery<SqlSelect>(value, drilldowns);
		}

		/// <summary>
		/// An empty name or Name selects the translated value; any other name is looked up in the
		/// query's fields.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static ITypedExpression<ISqlExpression> CustomValue(this ITranslationQuery<ISqlQuery> query, string name)
		{
			if (string.IsNullOrEmpty(name) || name == @"Name")
				return query.GetTranslatedValue();
			return query.Fields[name];
		}

		/// <summary>
		/// A math-expression roll-up is not an aggregation, and neither is a missing one.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		[SuppressMessage("Design", "CA1806:Do not ignore method results", Justification = "Pure.")]
		public static bool HasAggregation(this ColumnAggregation column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return column.RollUpMethod != null &&
				   column.RollUpMethod.RollUpType != EStatementType.MathExpression;
		}
		/// <summary>
		/// The same test as HasAggregation, made through IsNullOrEmpty.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "ColumnAggregation is record.")]
		public static bool IsAutoMetric(this ColumnAggregation column)
		{
			return !column.RollUpMethod.IsNullOrEmpty();
		}

		/// <summary>
		/// Tries long, then double, then decimal, all with the invariant culture, and returns the
		/// first that parses as a boxed value; empty text gives null. "1,000" becomes the long
		/// 1000, "2.5" fails as long and becomes the double 2.5, and text none of them accepts
		/// gives null. NaN and infinite doubles are rejected, so decimal gets its turn.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		[SuppressMessage("Security", "CA5362:Potential reference cycle causing denial of service", Justification = "Analyzer issue.")]
		public static object ParseFixedValue(this string fixedValue)
		{
			if (string.IsNullOrEmpty(fixedValue))
				return null;

			var format = CultureInfo.InvariantCulture;
			return
				TryParseFixedValue<long>(long.TryParse, fixedValue, NumberStyles.Number, format)
				?? TryParseFixedValue<double>(double.TryParse, fixedValue, NumberStyles.Number, format, item => !double.IsNaN(item) && !double.IsInfinity(item))
				?? TryParseFixedValue<decimal>(decimal.TryParse, fixedValue, NumberStyles.Currency, format);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static object ParseFixedValue(this ColumnAggregation column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return ParseFixedValue(column.FixedValue);
		}
		/// <summary>
		/// Boxes the parsed value so the three attempts can be chained with ??; a failed parse or a
		/// rejected value gives null.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		private static object TryParseFixedValue<T>(TryParser<T> parser, string value, NumberStyles styles, IFormatProvider format, [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1006:Do not nest generic types in member signatures", Justification = "Internal method.")] Predicate<T> predicate = null) where T : struct
		{
			if (parser == null)
				throw new ArgumentNullException(nameof(parser));

			if (parser(value, styles, format, out var result))
				if (predicate == null || predicate(result))
					return result;
			return null;
		}

		/// <summary>
		/// Returns the smallest interval in enum order, or null for a null or empty sequence;
		/// duplicates and order do not change the result.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ETimeInterval? Frequency(this IEnumerable<ETimeInterval> frequencies)
		{
			if (frequencies == null)
				return null;

			ETimeInterval? result = null;
			foreach (var item in frequencies)
			{
				if (result != null && item >= result)
					continue;

				result = item;
			}
			return result;
		}
		/// <summary>
		/// The key's frequency is the smallest of its time drilldown frequencies, or null when it
		/// has none.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "MetricResultKey is record.")]
		internal static ETimeInterval? Frequency(this MetricResultKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return key.DrillDowns.OfType<ColumnTimeDrillDown>().Select(item => item.Frequency).Frequency();
		}

		/// <summary>
		/// Keeps the key's user filters that name one of its dimensions, and only the given
		/// dimension when one is passed; each is resolved against the parameters' filters, and
		/// entries with no values are dropped. Every remaining dimension maps to an IN filter over
		/// its values.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static IReadOnlyDictionary<string, FilterValue> GetUserFilters(this MetricResultKey key, ReaderParameters parameters, string dimension = null)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return
				key.UserFilters
					.Where(entry => key.Dimensions.Contains(entry.Key) && (string.IsNullOrEmpty(dimension) || dimension == entry.Key))
					.Select(entry => new { entry, items = parameters.UserFilters.FindUserFilter(entry.Value) })
					.Where(a => a.items != null && a.items.Any())
					.Select(a => new { a, filter = FilterValue.In(a.items.ToArray()) })
					.Select(a => Pair.Create(a.a.entry.Key, a.filter))
					.ToDictionary();
		}
		/// <summary>
		/// With no dimensions, only time drilldowns survive; otherwise scope drilldowns are kept
		/// when their name is a dimension, and all other drilldowns pass. The result is lazy and
		/// reads source only when enumerated.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static IEnumerable<ColumnDrillDown> Intersect(this IEnumerable<ColumnDrillDown> source, DimensionItemCollection dimensions)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (dimensions == null)
				throw new ArgumentNullException(nameof(dimensions));

			if (!dimensions.Any())
				return source.OfType<ColumnTimeDrillDown>();
			return
				source
					.Select(item => new { item, scope = item as ColumnScopeDrillDown })
					.Where(a => a.scope == null || dimensions.Contains(a.scope.Name))
					.Select(a => a.item);
		}
		/// <summary>
		/// Keys follow the order of key.Dimensions; each maps to a column on the table, built from
		/// that dimension's metadata.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		internal static IOrderedDictionary<string, ITypedExpression<ISqlExpression>> DimensionExpressions(this MetricResultKey key, SqlTable table)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			var expressions = new OrderedDictionary<string, ITypedExpression<ISqlExpression>>(key.Dimensions.Count);
			foreach (var a in key.Dimensions.Select(item => new { item, dimension = key.ObjectMetadata.Dimensions[item] }).Select(a => new { a, column = CreateColumn(table, a.dimension) }))
				expressions.Add(a.a.item, a.column.AsSimple());
			return expressions;
		}

		/// <summary>
		/// Joins without a condition go to the end. A join with a condition goes right after the
		/// last join that has one, or first if none does, so conditioned joins stay ahead of
		/// unconditioned ones in their own order: [A(on), B] plus C(on) becomes [A, C, B].
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static void AppendJoin(this SqlSelect select, SqlJoin join)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));
			if (join == null)
				throw new ArgumentNullException(nameof(join));

			if (join.Condition == null)
			{
				select.JoinedTables.Add(join);
				return;
			}

			// FindLastIndex gives -1 when no join has a condition, so index + 1 puts the new join
			// at the front.
			var index = select.JoinedTables.FindLastIndex(item => item.Condition != null);
			select.JoinedTables.Insert(index + 1, join);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static void AppendJoin(this SqlSelect select, SqlTable from, SqlJoinType type = SqlJoinType.Inner, ISqlExpression condition = null)
		{
			var join = new SqlJoin(type, from, condition);
			select.AppendJoin(join);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static void AppendJoin(this SqlSelect select, ISqlCode source, SqlJoinType type = SqlJoinType.Inner, ISqlExpression condition = null)
		{
			var join = new SqlJoin(type, source, condition);
			select.AppendJoin(join);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static void AppendJoin(this SqlSelect select, SqlSelect from, SqlJoinType type = SqlJoinType.Inner, ISqlExpression condition = null)
		{
			var join = new SqlJoin(type, from, condition);
			select.AppendJoin(join);
		}
		/// <summary>
		/// Every join type other than Inner counts as outer.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsOuter(this SqlJoinType joinType)
		{
			return joinType != SqlJoinType.Inner;
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsOuter(this SqlJoin join)
		{
			return join?.JoinType.IsOuter() == true;
		}
		/// <summary>
		/// False for a null select.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool HasOuterJoins(this SqlSelect select)
		{
			return select?.JoinedTables.Any(item => item.IsOuter()) == true;
		}

		/// <summary>
		/// The argument is checked here, outside the iterator, so a null fails at the call rather
		/// than at the first MoveNext.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static IEnumerable<SqlTable> GetTables(this ISqlCode code)
		{
			if (code == null)
				throw new ArgumentNullException(nameof(code));

			return GetTablesIterator(code);
		}
		/// <summary>
		/// Walks depth-first: the select's source, then each joined source in order, then each
		/// non-null query of a union. A table is yielded once per reference, so a table used twice
		/// appears twice; other kinds of code yield nothing.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		private static IEnumerable<SqlTable> GetTablesIterator(ISqlCode code)
		{
			switch (code)
			{
				case SqlTable view:
					yield return view;
					break;

				case SqlSelect select:
					if (select.Source != null)
						foreach (var item in GetTablesIterator(select.Source))
							yield return item;
					foreach (var item in select.JoinedTables)
					foreach (var table in GetTablesIterator(item.Source))
						yield return table;
					break;

				case SqlUnion union:
					foreach (var item in union.Queries)
						if (item != null)
							foreach (var table in GetTablesIterator(item))
								yield return table;
					break;
			}
		}

		/// <summary>
		/// The column's database type comes from the metadata kind, and a missing length is stored
		/// as 0.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is record.")]
		public static ITypedExpression<SqlColumn> CreateColumn(this SqlTable table, string name, MetadataType type, ISqlExpression defaultValue = null)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var value = new SqlColumn(table, name, type.Kind.ToDbType(), type.IsNullable, defaultValue) { Length = type.Length ?? 0 };
			return value.Typed(type);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static ITypedExpression<SqlColumn> CreateColumn<TKey>(this SqlTable table, MetadataItem<TKey> metadata, ISqlExpression defaultValue = null)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));

			return table.CreateColumn(metadata.DbName, metadata.Type, defaultValue);
		}

		/// <summary>
		/// Returns the identifier that tells drilldowns of one kind apart: the dimension id, the
		/// frequency for date-time, the process id for swimlane, step and transition, or the filter
		/// definition id. Other kinds throw.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static object GetValue(this ColumnDrillDown drillDown)
		{
			if (drillDown == null)
				throw new ArgumentNullException(nameof(drillDown));

			switch (drillDown.Key.Kind)
			{
				case DrillDownKind.Dimension:
					return drillDown.Key.DimensionId;
				case DrillDownKind.DateTime:
					return drillDown.Key.Frequency;
				case DrillDownKind.SwimlaneGroup:
				case DrillDownKind.ProcessStep:
				case DrillDownKind.ProcessTransition:
					return drillDown.Key.ProcessId;
				case DrillDownKind.ProcessFilterDefinition:
					return drillDown.Key.ProcessFilterDefinitionId;
			}
			throw DrillDownKey.UnsupportedKind(drillDown.Key);
		}

		/// <summary>
		/// A null expression gives null; otherwise a reference to it through the source's query.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static ISqlExpression Alias(this IQuerySource<ISqlQuery> query, ISqlExpression expression)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			if (expression == null)
				return null;

			return expression.Reference(query.Query);
		}
		/// <summary>
		/// The drilldown's expression is aliased through the query so it can be read from outside
		/// it.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static ITypedExpression<ISqlExpression> DrillDownAlias(this IDrillDownsQuery<ISqlQuery> query, DrillDownKey key)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			return query.DrillDowns[key].Alias(query.Query);
		}

		/// <summary>
		/// Reads the value at the index position, converted according to its metadata kind.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static object GetTypedValue(this IDataRecord record, ExpressionIndex index)
		{
			if (record == null)
				throw new ArgumentNullException(nameof(record));
			if (index == null)
				throw new ArgumentNullException(nameof(index));

			return TypedReader.GetTypedValue(record, index.Index, index.Type.Kind);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static object GetTypedNullableValue(this IDataRecord record, ExpressionIndex index)
		{
			if (record == null)
				throw new ArgumentNullException(nameof(record));
			if (index == null)
				throw new ArgumentNullException(nameof(index));

			return TypedReader.GetTypedNullableValue(record, index.Index, index.Type.Kind);
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static ExpressionIndex Alias(this IQuerySource<ISqlQuery> query, ExpressionIndex expression)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			return expression?.Alias(query.Query);
		}

		/// <summary>
		/// Null when the column has no sorting entry in the parameters.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		public static SortOptions? SortOptions(this ReaderColumn column, ReaderParameters parameters)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return parameters.Sorting.GetValueOrNull(column);
		}
		/// <summary>
		/// An unsorted column is neither ascending nor descending, so both checks return false for
		/// it.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsSortedAscending(this ReaderColumn column, ReaderParameters parameters)
		{
			return column.SortOptions(parameters)?.IsAscending == true;
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsSortedDescending(this ReaderColumn column, ReaderParameters parameters)
		{
			return column.SortOptions(parameters)?.IsAscending == false;
		}
		/// <summary>
		/// Likewise, ByTranslation and ByValue are both false for an unsorted column.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsSortedByTranslation(this ReaderColumn column, ReaderParameters parameters)
		{
			return column.SortOptions(parameters)?.ByTranslation == true;
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static bool IsSortedByValue(this ReaderColumn column, ReaderParameters parameters)
		{
			return column.SortOptions(parameters)?.ByTranslation == false;
		}

		/// <summary>
		/// Only two directions come out; None is never produced.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static SqlOrderByDirection Direction(this SortOptions options)
		{
			return options.IsAscending
					   ? SqlOrderByDirection.Ascending
					   : SqlOrderByDirection.Descending;
		}
		/// <summary>
		/// Serializes a clone rather than the passed instance, using the shared serializer.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static string ToXml(this ConnectionInformation value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			var clone = (ConnectionInformation)value.Clone();
			using (var writer = new StringWriter())
			{
				ConnectionSerializer.Value.Serialize(writer, clone);
				return writer.ToString();
			}
		}
		/// <summary>
		/// Parses with no XML resolver, so external resources named in the text are not fetched;
		/// malformed text makes the serializer throw.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		[SuppressMessage("Design", "AV1561:Minimize the number of catch clauses in a try statement", Justification = "Need to handle the case explicitly.")]
		public static ConnectionInformation FromXml(this string value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			using (var stringReader = new StringReader(value))
			using (var reader = new XmlTextReader(stringReader))
			{
				reader.XmlResolver = null;
				return (ConnectionInformation)ConnectionSerializer.Value.Deserialize(reader);
			}
		}

		/// <summary>
		/// The source's Metadata text holds the serialized connection.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static ConnectionInformation MetadataInformation(this SourceId sourceId)
		{
			if (sourceId == null)
				throw new ArgumentNullException(nameof(sourceId));

			return FromXml(sourceId.Metadata);
		}
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static ConnectionInformation DeployInformation(this SourceId sourceId)
		{
			if (sourceId == null)
				throw new ArgumentNullException(nameof(sourceId));

			return FromXml(sourceId.Deploy);
		}
		/// <summary>
		/// Always creates a new source, with the connection serialized as its deploy text and the
		/// connection's database type.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "It is record.")]
		public static SourceId ChangeDeploy(this SourceId sourceId, ConnectionInformation connection)
		{
			if (sourceId == null)
				throw new ArgumentNullException(nameof(sourceId));
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var deploy = ToXml(connection);
			return new SourceId(sourceId.ProjectId, sourceId.ProjectName, sourceId.Metadata, deploy, connection.DatabaseType);
		}
		/// <summary>
		/// Returns the same instance when the deploy text is unchanged, and then databaseType is
		/// not applied.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		public static SourceId ChangeDeploy(this SourceId sourceId, string deploy, EDatabaseType databaseType)
		{
			if (sourceId == null)
				throw new ArgumentNullException(nameof(sourceId));

			if (deploy != sourceId.Deploy)
				return new SourceId(sourceId.ProjectId, sourceId.ProjectName, sourceId.Metadata, deploy, databaseType);
			return sourceId;
		}

		/// <summary>
		/// Builds the overlap test for a box (x1, y1, x2, y2) against the normalized rectangle,
		/// with strict comparisons: X1 &lt; x2 and x1 &lt; X2 on x, while on y the comparisons run
		/// the other way, Y1 &gt; y2 and y1 &gt; Y2, so Y1 acts as the upper bound. Boxes that only
		/// touch an edge do not match.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Not in our case.")]
		public static ISqlOperand[] Intersects(this GeometryRect rect, ISqlExpression x1, ISqlExpression y1, ISqlExpression x2, ISqlExpression y2)
		{
			if (rect == null)
				throw new ArgumentNullException(nameof(rect));

			if (x1 == null)
				throw new ArgumentNullException(nameof(x1));
			if (y1 == null)
				throw new ArgumentNullException(nameof(y1));
			if (x2 == null)
				throw new ArgumentNullException(nameof(x2));
			if (y2 == null)
				throw new ArgumentNullException(nameof(y2));

			var normalized = rect.Normilize();
			var minX = new SqlConstant(normalized.X1);
			var minY = new SqlConstant(normalized.Y1);
			var maxX = new SqlConstant(normalized.X2);
			var maxY = new SqlConstant(normalized.Y2);

			var result =
				new ISqlOperand[]
				{
						minX,
						OpLessThan,
						x2,
						OpAnd,
						x1,  
						OpLessThan,
						maxX, 
						OpAnd,
						minY,
						OpGreaterThan,
						y2,
						OpAnd,
						y1,
						OpGreaterThan,
						maxY
				};
			return result;
		}
		/// <summary>
		/// Point test with inclusive bounds, X1 &lt;= x &lt;= X2 and Y2 &lt;= y &lt;= Y1, so a
		/// point on an edge matches.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Not in our case.")]
		public static ISqlOperand[] Intersects(this GeometryRect rect, ISqlExpression x, ISqlExpression y)
		{
			if (rect == null)
				throw new ArgumentNullException(nameof(rect));

			if (x == null)
				throw new ArgumentNullException(nameof(x));
			if (y == null)
				throw new ArgumentNullException(nameof(y));

			var normalized = rect.Normilize();
			var minX = new SqlConstant(normalized.X1);
			var minY = new SqlConstant(normalized.Y1);
			var maxX = new SqlConstant(normalized.X2);
			var maxY = new SqlConstant(normalized.Y2);

			var result =
				new ISqlOperand[]
				{
						minX,
						OpLessThanOrEqual,
						x,
						OpAnd,
						x,
						OpLessThanOrEqual,
						maxX,
						OpAnd,
						maxY,
						OpLessThanOrEqual,
						y,
						OpAnd,
						y,
						OpLessThanOrEqual,
						minY
				};
			return result;
		}

		/// <summary>
		/// Spatial filters run on the deploy database unless it is Azure.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Internal method.")]
		internal static bool CanUseSpatialFiltersOnDeployDatabase(this ReaderParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return parameters.SourceId.DeployDatabaseType != EDatabaseType.MicrosoftAzure;
		}

		/// <summary>
		/// A math-expression roll-up counts as empty, like a null one.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Analyzer issue.")]
		public static bool IsNullOrEmpty(this RecordRollUpMethod value)
		{
			return value == null || value.RollUpType == EStatementType.MathExpression;
		}
		/// <summary>
		/// Null gives an empty string; otherwise the type always appears, and field and text are
		/// appended only when present, each behind a separator.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is record.")]
		public static string ToLogString(this RecordRollUpMethod value)
		{
			if (value == null)
				return string.Empty;

			var result = new StringBuilder().Append("Type: ").Append(value.RollUpType);
			if (!string.IsNullOrEmpty(value.ReferencedField))
				result.AppendSeparator(", ").Append("Field: ").Append(value.ReferencedField);
			if (!string.IsNullOrEmpty(value.DisplayText))
				result.AppendSeparator(", ").Append("Text: ").Append(value.DisplayText);
			return result.ToString();
		}

		/// <summary>
		/// Moves the inner select's ordering to the outer one: each item is re-created as a
		/// reference to its expression through inner, with the same direction, and the inner list
		/// is then emptied.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is method extension.")]
		[SuppressMessage("Design", "CA1501:Avoid excessive inheritance", Justification = "Can't see reference in code.")]
		public static void MoveOrderByFrom(this SqlSelect select, SqlSelect inner)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));
			if (inner == null)
				throw new ArgumentNullException(nameof(inner));

			// The same select is refused, because items are read from inner's list while they are
			// added to select's, and the clear would then wipe what was added.
			if ((object)select == (object)inner)
				throw new ArgumentException(@"ReferenceEquals(select, inner)", nameof(inner));
			var items =
				inner
					.OrderItems
					.Select(item => new { item, alias = item.Expression.Reference(inner) })
					.Select(a => new SqlOrderBy(a.alias, a.item.Direction));
			select.OrderItems.AddRange(items);
			inner.OrderItems.Clear();
		}
		/// <summary>
		/// Code that is not a select is wrapped in a new select so the overload below can change
		/// its columns.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Exception.")]
		public static SqlExists BuildExists(this ISqlCode source, IEnumerable<ISqlOperand> where, EDatabaseType databaseType, bool negative = false)
		{
			return BuildExists(source as SqlSelect ?? new SqlSelect(source), where, databaseType, negative);
		}
		/// <summary>
		/// Changes source in place: its columns become the single constant One, and where is ANDed
		/// into its existing conditions; negative yields NOT EXISTS.
		/// </summary>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Exception.")]
		public static SqlExists BuildExists(this SqlSelect source, IEnumerable<ISqlOperand> where, EDatabaseType databaseType, bool negative = false)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			source.Columns.Clear();
			source.Columns.Add(One);
			// Only SQL Server and MySQL get the one-row limit; other databases keep the select
			// without it.
			if (databaseType == EDatabaseType.MS_SQL_Server || databaseType == EDatabaseType.MySql5)
				source.TopRecordsCount = 1;

			if (where != null)
				source.Where.AndAdd(where);
			return new SqlExists(source, negative);
		}
		#endregion

		#region Fields

		/// <summary>
		/// Built on first use and then shared by ToXml and FromXml, since constructing an
		/// XmlSerializer is costly.
		/// </summary>
		private static Lazy<XmlSerializer> ConnectionSerializer { get; } = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(ConnectionInformation)));

		#endregion
		#region Fields

		/// <summary>
		/// Visitor that reports whether a query contains a direct expression; the first one found
		/// returns true and stops the walk.
		/// </summary>
		[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "Extensibility.")]
		[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "Can't be resolved.")]
		private sealed class DirectExpressionFinder : SqlLayerVisitor<bool>
		{
			#region Methods

			/// <summary>
			/// The walk starts with false, so a tree without any direct expression yields false.
			/// </summary>
			[SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "It is convenient.")]
			public static bool Find(ISqlCode query)
			{
				if (query == null)
					throw new ArgumentNullException(nameof(query));

				var finder = new DirectExpressionFinder();
				return finder.Visit(query, false);
			}
			protected override bool OnDirectExpressionVisiting(SqlDirectExpression value, bool context, out bool continueVisiting)
			{
				continueVisiting = false;
				return true;
			}

			#endregion
		}

		/// <summary>
		/// Matches the TryParse overloads of long, double and decimal that take number styles and a
		/// format provider.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1006:Do not nest generic types in member signatures", Justification = "Internal method.")]
		private delegate bool TryParser<T>(string value, NumberStyles styles, IFormatProvider format, out T result);

		#endregion
	}
}
