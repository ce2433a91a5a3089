/*
 * Turns the dimensions, fields and time axis of a mapping document into typed SQL expressions,
 * with subclasses supplying field lookup and root-source switching. GetDimension goes through
 * GetFieldInfo, builds the field's expression or its derived-field expression through
 * GetExpression, applies any transform function and a cast to the dimension's type, and then masks
 * the result. The set of masked dimensions is read from the project configuration once, in the
 * constructor. The first Create overload may wrap the main source in a custom-calendar source,
 * while the second always returns the main source.
 */
namespace IxbeDor.Insight.DataProcessing
{
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.Common.TypeUtils;
	using IxbeDor.Insight.DataDefs;
	using IxbeDor.Insight.DataDefs.DocumentModels;
	using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
	using IxbeDor.Insight.DataDefs.EventMapper;
	using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
	using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
	using IxbeDor.Insight.DBCore;
	using IxbeDor.Insight.DBCore.SqlLayer;
	using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	/// <summary>
	/// Builds a query on the fly for <see cref="IDBMappingDocument"/>.
	/// </summary>
	[DebuggerDisplay("{RootSource.AliasOrName}")]
	internal abstract class OnDemandQuerySource
	{
		/// <summary>
		/// Project and parameters are required; the query parameters and requested dimensions may
		/// be null.
		/// </summary>
		protected OnDemandQuerySource(
			Project project,
			ReaderParameters parameters,
			QueryParameters queryParameters = null,
			IEnumerable<string> requestedDimensions = null)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			this.Project = project;
			Locale = parameters.Locale;
			QueryParameters = queryParameters;
			RequestedDimensions = requestedDimensions.ToReadOnlyHashSet();
			// A null masked-dimension list in the configuration gives an empty set, so no
			// dimension is masked.
			MaskedDimensions = new HashSet<string>(project.SolutionConfiguration.Configuration.MaskedDimensions ?? new System.Collections.ObjectModel.Collection<string>());
		}

		public abstract IDBMappingDocument Document { get; protected set; }

		public abstract DBMappingSourceBase RootSource { get; protected set; }

		public abstract SqlSelect Select { get; protected set; }

		public abstract OnDemandExternalResults ExternalResults { get; }

		public abstract ConnectionInformation OnDemandConnection { get; }

		public abstract IDictionary<DrillDownKey, ITypedExpression<ISqlExpression>> ProcessDrillDowns { get; }

		private HashSet<string> MaskedDimensions { get; }

		protected Project Project { get; }

		protected string Locale { get; }

		protected QueryParameters QueryParameters { get; }

		protected ReadOnlyHashSet<string> RequestedDimensions { get; }

		public static OnDemandQuerySource Create(
			IDBMappingDocument document,
			DBMappingSourceBase rootSource,
			Project project,
			ReaderParameters parameters = null,
			QueryParameters queryParameters = null,
			IReadOnlyCollection<string> requestedDimensions = null,
			OnDemandExternalResults externalResults = null,
			bool isDataLoad = false,
			IOnDemandTables onDemandTables = null)
		{
			var main = new OnDemandQuerySourceMain(document, rootSource, project, parameters, queryParameters, requestedDimensions, externalResults, isDataLoad, onDemandTables);
			// When the custom-calendar builder returns null, the plain main source is returned.
			return OnDemandQuerySourceWithCustomCalendarBuilder.CreateSource(main, project, parameters, queryParameters) ?? main;
		}

		public static OnDemandQuerySource Create(
			IDBMappingDocument metric,
			Project project,
			ReaderParameters parameters,
			QueryParameters queryParameters = null,
			IReadOnlyCollection<string> dimensions = null,
			OnDemandExternalResults externalResults = null,
			bool forDataLoad = false,
			IOnDemandTables onDemandTables = null)
		{
			if (metric == null)
			{
				throw new ArgumentNullException(nameof(metric));
			}

			// Index 0 is read, so the mapping must have at least one root source; this overload
			// skips the custom-calendar builder.
			return new OnDemandQuerySourceMain(
				metric, 
				metric.DBMapping.RootSources[0], 
				project, 
				parameters, 
				queryParameters, 
				dimensions, 
				externalResults, 
				forDataLoad, 
				onDemandTables);
		}

		/// <summary>
		/// change to another Document
		/// </summary>
		public void ChangeDocument(IDBMappingDocument document)
		{
			// The document is assigned first, and then its first root source becomes the current
			// source.
			Document = document;
			ChangeSource(document.DBMapping.RootSources[0]);
		}

		/// <summary>
		/// Changes root table in <see cref="IDBMappingDocument"/>
		/// </summary>
		public void ChangeSource(DBMappingSourceBase rootSource)
		{
			ChangeSourceCore(rootSource);
		}

		public ITypedExpression<ISqlExpression> GetDimensionWithoutAggregation(string dimensionId)
		{
			if (dimensionId == null)
			{
				throw new ArgumentNullException(nameof(dimensionId));
			}
			// Passing false for checkRequired lets the field-info lookup skip its required check.
			FieldInfo fieldInfo = GetFieldInfo(dimensionId, false);
			if (fieldInfo == null)
			{
				return null;
			}
			DerivedField derivedField = fieldInfo.Derived;
			// The plain expression is returned when the transform itself aggregates, when there is
			// no derived field, or when the derived expression contains no aggregation.
			if ((fieldInfo.Transform?.IsAggregation).IsTrue() || derivedField.IsNullOrEmpty() || !derivedField.TransformationExpression.HasAggregation(Document))
			{
				return fieldInfo.Field ?? GetExpression(fieldInfo.Derived.TransformationExpression).Typed(fieldInfo.Derived.MetaType(true));
			}
			var expressionElements = derivedField.TransformationExpression.ExpressionElements;
			// A single-element expression is inspected through that element; otherwise the whole
			// expression is tried as a function operand.
			SQLFunctionOperand sqlfunctionOperand = (expressionElements.Count == 1) ? (expressionElements[0] as SQLFunctionOperand) : ((object)derivedField.TransformationExpression as SQLFunctionOperand);
			if (sqlfunctionOperand != null)
			{
				string name = sqlfunctionOperand.Name;
				// Only names recognised as an aggregation kind are unwrapped: for SUM(Amount), the
				// first argument Amount is built and typed with the derived field's metadata type.
				if (name.GetAggregationKind().HasValue)
				{
					var innerStatement = sqlfunctionOperand.ArgumentsStatements[0];
					return this.GetExpression(innerStatement, null).Typed(derivedField.MetaType(true));
				}
			}
			// Reached when the aggregation is not a recognised single function call.
			throw new ArgumentException("Can't extract aggregation argument.");
		}

		public ITypedExpression<ISqlExpression> GetDimension(string dimensionId)
		{
			ITypedExpression<ISqlExpression> result = this.GetDimensionInternal(dimensionId);
			if (result == null)
			{
				return result;
			}
			// Masking comes after the cast and transform steps, so it wraps the final expression.
			return ApplyMaskFunction(result, dimensionId);
		}

		private ITypedExpression<ISqlExpression> GetDimensionInternal(string dimensionId)
		{
			// Only a Float-to-Int conversion counts as lossy here.
			bool IsDataLossCast(ETypeKind fromType, ETypeKind toType)
			{
				return fromType == ETypeKind.Float && toType == ETypeKind.Int;
			}

			if (dimensionId == null)
			{
				throw new ArgumentNullException(nameof(dimensionId));
			}
			var fieldInfo = GetFieldInfo(dimensionId);
			if (fieldInfo == null)
			{
				return null;
			}
			// A direct field expression takes precedence over the derived-field expression.
			ITypedExpression<ISqlExpression> currentExpr = fieldInfo.Field ?? GetExpression(fieldInfo.Derived.TransformationExpression).Typed(fieldInfo.Derived.MetaType(true));
			DimensionItem dimension = Document.Items[dimensionId];
			// The expression is kept when its kind matches the dimension type and, for string or
			// text, its length also matches; only the nullability is adjusted then. Anything else,
			// such as a Float field under an Int dimension, is cast to the dimension's type.
			Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> castExpression = new Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>(delegate(ITypedExpression<ISqlExpression> expr)
			{
				var downstreamType = dimension.MetaType(true);
				return ((expr.Type.Kind == dimension.Type) && (!expr.Type.IsStringOrText() || (expr.Type.Length == downstreamType.Length)))
					? expr.WithNullable(downstreamType.IsNullable)
					: expr.AsType(downstreamType)
					  .Typed(downstreamType);
			});
			if (!fieldInfo.Transform.IsNullOrEmpty())
			{
				string sqlFunction = fieldInfo.Transform.SqlFunction;
				Nullable<ETypeKind> typeKind = fieldInfo.Transform.TypeKind;
				// With a declared result kind, the function wraps the raw expression, is typed as
				// nullable of that kind, passes through GroupingResult and is then cast.
				if (typeKind.HasValue)
				{
					SqlFunction statement = new SqlFunction(sqlFunction, new[]
					{
						currentExpr.Expression
					});
					MetadataType metadataType = MetadataType.Nullable(typeKind.Value, null);
					return castExpression(new GroupingResult(TypedExpression.Typed(statement, metadataType), null).Result);
				}
				// For a lossy cast, the function runs on the uncast Float value and keeps its
				// type, and only its result is cast to Int.
				if (IsDataLossCast(currentExpr.Type.Kind, dimension.Type))
				{
					return castExpression(new SqlFunction(sqlFunction, new[]
					{
						currentExpr.Expression
					}).Typed(currentExpr.Type));
				}
				// Otherwise the cast comes first and the function wraps the cast value, keeping
				// the cast type.
				ITypedExpression<ISqlExpression> val = castExpression(currentExpr);
				return new SqlFunction(sqlFunction, new[]
				{
					val.Expression
				}).Typed(val.Type);
			}
			return castExpression(currentExpr);
		}

		/// <summary>
		/// Gets expression for the time dimension, optionally shifted.
		/// </summary>
		public ITypedExpression<ISqlExpression> GetTime(
			DateTimeDuration shift = null,
			string timeDimensionId = null)
		{
			// An explicit id overrides the document's time dimension, but an empty string is not
			// null: passing "" gives no time dimension, so the default time expression is used.
			var time = string.IsNullOrEmpty(timeDimensionId ?? Document.TimeDimensionId) ? (ITypedExpression<ISqlExpression>)null : this.GetDimension(timeDimensionId ?? this.Document.TimeDimensionId);
			// The default is also used when the dimension resolves to no expression.
			var info = time ?? QueryExtensions.GetDefaultTimeExpression();
			// The shift is applied inside the expression through Transform, keeping the original
			// type information.
			return shift == null ? info : info.Transform(item => item.Shift(shift));
		}

		/// <summary>
		/// Gets all requested dimensions
		/// </summary>
		internal Dictionary<string, ITypedExpression<ISqlExpression>> GetDimensions(IEnumerable<string> dimensionsIds = null)
		{
			// With no ids given, only items whose purpose is Dimension are taken.
			var dims = dimensionsIds ?? Document.Items.Where(item => item.Purpose == DimensionPurpose.Dimension).Select(item => item.Id);
			// Ids whose dimension resolves to null are dropped rather than mapped to null.
			return dims
				.Select(item => new
				{
					item,
					expr = GetDimension(item)
				})
				.Where(a => a.expr != null)
				.Select(a => Pair.Create(a.item, a.expr))
				.ToDictionary();
		}

		private ITypedExpression<ISqlExpression> ApplyMaskFunction(ITypedExpression<ISqlExpression> expression, string dimensionId)
		{
			if (dimensionId == null)
			{
				throw new ArgumentNullException(nameof(dimensionId));
			}
			if (expression == null)
			{
				return null;
			}
			DimensionItem dimension = Document.Items.GetItemOrDefault(dimensionId);
			// Masking applies only when the dimension exists, defines a mask function and its id
			// is in the configured masked set.
			if (dimension == null || !dimension.HasMaskFunction || !MaskedDimensions.Contains(dimension.Id))
			{
				return expression;
			}
			// The expression becomes the single argument of the dimension's mask function.
			return TypedExpression.Transform(
				expression, 
				item => new SqlFunction(dimension.MaskFunction, new ISqlExpression[] { 
					item 
				}), 
				null);
		}

		internal FieldInfo GetFieldInfo(string dimensionId, bool checkRequired = true)
		{
			return GetFieldInfoCore(dimensionId, checkRequired);
		}

		internal ITypedExpression<ISqlExpression> GetField(string fieldId, string sourceAliasOrName)
		{
			return GetFieldCore(fieldId, sourceAliasOrName);
		}

		internal ISqlExpression GetExpression(BaseStatement statement, Func<BaseExpressionElement, ISqlExpression> specialReplace = null)
		{
			if (statement == null)
			{
				throw new ArgumentNullException(nameof(statement));
			}
			// Field operands are resolved through GetField using the operand's table alias; an
			// unresolved field yields a null expression.
			return OnDemandStatementVisitor.VisitDerivedField(
				statement, 
				Project, 
				Locale, 
				(FieldOperand operand) => GetField(operand.FieldId, operand.TableAlias)?.Expression, 
				QueryParameters, 
				specialReplace);
		}

		protected abstract FieldInfo GetFieldInfoCore(string dimensionId, bool checkRequired = true);

		protected abstract ITypedExpression<ISqlExpression> GetFieldCore(string fieldId, string sourceAliasOrName);

		protected abstract void ChangeSourceCore(DBMappingSourceBase rootSource);

		/// <summary>
		/// Carries a direct field expression, a derived field and an optional transform; callers
		/// use Field when it is set and fall back to Derived otherwise.
		/// </summary>
		internal sealed class FieldInfo
		{
			public FieldInfo(ITypedExpression<ISqlExpression> field, DerivedField derived, TransformFunction transform)
			{
				Field = field;
				Derived = derived;
				Transform = transform;
			}

			public ITypedExpression<ISqlExpression> Field
			{
				get;
			}

			public DerivedField Derived
			{
				get;
			}

			public TransformFunction Transform
			{
				get;
			}
		}
	}
}
