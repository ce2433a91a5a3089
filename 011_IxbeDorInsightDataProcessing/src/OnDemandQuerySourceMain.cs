/*
 * Query source for one mapping document. The constructor stores the root source, the external
 * results and the deploy connection, maps requested dimensions to the fields of each source,
 * resolves the document's on-demand connection, and then builds the column sources and the main
 * select. Dimension ids are later resolved through the root's links to a column of the matching
 * column source or to a derived expression. ChangeSourceCore can swap the root afterwards and keep
 * the built column sources by mapping new aliases to the old ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{

	[DebuggerDisplay("{RootSource.AliasOrName}")]
	internal sealed partial class OnDemandQuerySourceMain : OnDemandQuerySource
	{
		public override IDictionary<DrillDownKey, ITypedExpression<ISqlExpression>> ProcessDrillDowns { get; } = new Dictionary<DrillDownKey, ITypedExpression<ISqlExpression>>();

		/// <summary>
		/// DeployConnection comes from the solution's data source document, which must be a
		/// DataSource for the cast to succeed.
		/// </summary>
		private OnDemandQuerySourceMain(
			DBMappingSourceBase                rootSource,
			Project                            project,
            ReaderParameters                   parameters,
            QueryParameters                    queryParameters     = null,
			IReadOnlyCollection<string>        requestedDimensions = null,
            OnDemandExternalResults            externalResults     = null)
			: base(project, parameters, queryParameters, requestedDimensions)
		{
			if (rootSource == null)
				throw new ArgumentNullException(nameof(rootSource));
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			this.RootSource     = rootSource;
            this.ExternalResults = externalResults ?? new OnDemandExternalResults();
			this.DeployConnection = ((DataSource)project.SolutionConfiguration.DataSource.Document).Connection;
		}

		public OnDemandQuerySourceMain(
			IDBMappingDocument                 document,
			DBMappingSourceBase                rootSource,
            Project                            project,
            ReaderParameters                   parameters          = null,
            QueryParameters                    queryParameters     = null,
			IReadOnlyCollection<string>        requestedDimensions = null,
			OnDemandExternalResults            externalResults     = null,
			bool                               isDataLoad          = false,
			IOnDemandTables                    onDemandTables      = null)
            : this(rootSource, project, parameters, queryParameters, requestedDimensions, externalResults)
		{
			if (document == null)
				throw new ArgumentNullException(nameof(document));

			this.Document     = document;

			//TR-1333: The requestedDimensions can be present and still empty.
			this.MappedFields = requestedDimensions?.Any() == true ? OnDemandRequestedFieldsFinder.GetMappedDimensions(document, requestedDimensions, parameters?.CommonFilters.Keys.ToHashSet())
				                                                   : new Dictionary<string, ReadOnlyHashSet<string>>().AsReadOnly();
			
			// OnDemandConnection must be set before BuildSourcesAndSelect, because GetUserFilters
			// reads its DatabaseType while the joins and the root are built.
			this.OnDemandConnection = document.GetOnDemandConnection(this.DeployConnection, null);

			this.BuildSourcesAndSelect(parameters, isDataLoad, onDemandTables);
		}

		#region QuerySource members

        public override IDBMappingDocument    Document       { get; protected set; }
		public override DBMappingSourceBase   RootSource     { get; protected set; }
        public override SqlSelect             Select         { get; protected set; }
		public override OnDemandExternalResults ExternalResults{ get; }
		public override ConnectionInformation OnDemandConnection { get; }

		#endregion

		#region private properties

		private ConnectionInformation                                     DeployConnection { get; }

		private ColumnSourcesCollection                                   ColumnSources     { get; set; }
        private ReadOnlyDictionary<string, string>                        AliasMapping      { get; set; }
		private ReadOnlyDictionary<string, ReadOnlyHashSet<string>>       MappedFields      { get; }

        #endregion

		#region protected methods

		/// <summary>
		/// Sources of the old and new roots are paired by position in MappingSources(true), and
		/// each new alias maps to the old alias under which its column source is stored. Example:
		/// old [A, B] and new [X, Y] give X→A and Y→B. Alias is applied to the old alias before
		/// AliasMapping is replaced, so repeated changes still point back to the aliases used when
		/// the sources were built. A new list longer than the old one makes oldSources[index]
		/// throw.
		/// </summary>
		protected override void ChangeSourceCore(DBMappingSourceBase rootSource)
		{
			if (rootSource == null)
				throw new ArgumentNullException(nameof(rootSource));

			var oldSources = this.RootSource.MappingSources(true).ToList();
			var newSources = rootSource.MappingSources(true).ToList();


			this.AliasMapping = newSources.Indexed()
										  .ToDictionary(item => item.Key.AliasOrName, item => Alias(oldSources[item.Value].AliasOrName))
										  .AsReadOnly();
			this.RootSource   = rootSource;
		}

		/// <summary>
		/// Returns null when checkRequired is set and a non-empty RequestedDimensions lacks the id,
		/// or when no link is found. A column is looked up only when the link has no derived field,
		/// in the column source of the last source on the link's path after alias mapping. Null is
		/// also returned when there is neither a column nor a derived field.
		/// </summary>
		protected override FieldInfo GetFieldInfoCore(string dimensionId, bool checkRequired = true)
		{
			if (checkRequired && RequestedDimensions.Any() && !RequestedDimensions.Contains(dimensionId))
			{
				//Dimension is not requested. Do not build any joins.
				return null;
			}

			var link = this.RootSource.FindLink(dimensionId);
			if (link == null)
			{
				//Dimension is not found. Do not build any joins.
				return null;
			}

			var source = RootSource.FindMappingSource(link.Path);
			var derived = link.DerivedField(source);

			ITypedExpression<ISqlExpression> expression = null;
			if (derived.IsNullOrEmpty())
			{
				var key = link.Path.Last();
				var alias = this.Alias(key);
				expression = this.ColumnSources[alias][link.Source];
			}
			var function = link.Transformation();

			if (expression == null && derived.IsNullOrEmpty())
				return null;

			return new FieldInfo(expression, derived, function);
		}

		/// <summary>
		/// Finds the mapping source by alias among MappingSources(true) and throws when none
		/// matches. Without a derived field, the column comes from the stored column source under
		/// the mapped alias. With one, its transformation expression is parsed and typed with the
		/// derived field's meta type.
		/// </summary>
		protected override ITypedExpression<ISqlExpression> GetFieldCore(string fieldId, string sourceAliasOrName)
		{
			if (string.IsNullOrEmpty(fieldId))
				throw new ArgumentNullException(nameof(fieldId));
			if (string.IsNullOrEmpty(sourceAliasOrName))
				throw new ArgumentNullException(nameof(sourceAliasOrName));
			var mappingSource = this.RootSource.MappingSources(true).FirstOrDefault(item => item.AliasOrName == sourceAliasOrName);
			if (mappingSource == null)
				throw new ArgumentException($"DataSource with name '{sourceAliasOrName}' is not found");
			var derived = mappingSource.DerivedFields.GetItemOrDefault(fieldId);
			if (derived.IsNullOrEmpty())
				return this.ColumnSources[Alias(mappingSource.AliasOrName)][fieldId];
			return this.GetExpression(derived.TransformationExpression).Typed(derived.MetaType());
		}

		#endregion

		#region private methods

		/// <summary>
		/// Null for an empty alias or for a source with no mapped fields;
		/// BuildColumnSourceForOnDemandRecord passes this on as the requested dimensions.
		/// </summary>
		private ReadOnlyHashSet<string> GetRequestedDimensions(string sourceAlias)
		{
			if (string.IsNullOrEmpty(sourceAlias))
				return null;
			
			return this.MappedFields.GetValueOrDefault(sourceAlias, null);
		}
		
		/// <summary>
		/// Returns the alias unchanged until ChangeSourceCore has built a mapping, and also for an
		/// alias the mapping does not contain.
		/// </summary>
		private string Alias(string sourceAlias)
		{
			if(this.AliasMapping != null)
                return this.AliasMapping.GetValueOrDefault(sourceAlias, sourceAlias);
            return sourceAlias ;
        }

		/// <summary>
		/// Returns no filters when the source's document is not an IDimensionItemsHolder or the
		/// source is not managed. Otherwise each user filter is turned into SQL operands against
		/// the source's column for that filter's key, in the given database dialect.
		/// </summary>
		private static ISqlOperand[] GetUserFilters(IColumnSource source, ReaderParameters parameters, EDatabaseType databaseType)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (!(source.MappingSource.SourceDocument.Document is IDimensionItemsHolder holder) || !source.MappingSource.IsManaged())
			{
				return Array.Empty<ISqlOperand>();
			}
			return parameters.UserFilters.GetSqlOperands(holder.Dimensions(), item => source[item.Key].Expression, databaseType).ToArray();
		}
		#endregion
		
	}

}
