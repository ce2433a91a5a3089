/*
 * Presents an existing on-demand query source with some dimensions replaced by caller-supplied
 * calendar expressions. Document, root source, connection, external results and drill-downs all
 * come from the wrapped main source. When a wrapper select is given, fields and dimensions fetched
 * from the main source are added as columns to the main source's inner select and exposed as
 * aliases, so the wrapper can refer to them. Without a wrapper select, main-source values pass
 * through unchanged. The root source can never be changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing {
    sealed class OnDemandQuerySourceWithCustomCalendar : OnDemandQuerySource {
        public OnDemandQuerySourceWithCustomCalendar(OnDemandQuerySource mainSource, SqlSelect? wrapperSelect, IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> calendarDimensions, Project project, ReaderParameters parameters, QueryParameters? queryParameters)
            : base(project, parameters, queryParameters, null) {
            if (mainSource == null) {
                throw new ArgumentNullException(nameof(mainSource));
            }

            if (calendarDimensions == null) {
                throw new ArgumentNullException(nameof(calendarDimensions));
            }

            this.MainSource = mainSource;
            this.WrapperSelect = wrapperSelect;
            // Each calendar dimension keeps its supplied expression and borrows the transformation
            // of the main root source's link with the same key; if no link exists, the
            // transformation is null.
            this.Dimensions = calendarDimensions.Select(dimension => new { dimension, link = this.MainSource.RootSource.FindLink(dimension.Key) })
                                      .Select(a => new { item = a, fieldInfo = new OnDemandQuerySource.FieldInfo(a.dimension.Value, null, a.link?.Transformation()) })
                                      .Select(a => Pair.Create(a.item.dimension.Key, a.fieldInfo))
                                      .ToDictionary();
            this.Fields = new Dictionary<(string, string?), ITypedExpression<ISqlExpression>>();
            // When there is no wrapper, this source shares the main source's select, which is why
            // values from the main source can be used there without aliasing.
            this.Select = wrapperSelect ?? this.MainSource.Select;
        }

        OnDemandQuerySource MainSource { get; }
        SqlSelect? WrapperSelect { get; }
        IDictionary<string, OnDemandQuerySource.FieldInfo> Dimensions { get; }
        IDictionary<(string, string?), ITypedExpression<ISqlExpression>> Fields { get; }

        public override IDBMappingDocument Document {
            get => this.MainSource.Document;
            // The setter always throws, so this source cannot be repointed away from the main
            // source.
            protected set => throw RootSourceChangeException();
        }

        public override DBMappingSourceBase RootSource {
            get => this.MainSource.RootSource;
            protected set => throw RootSourceChangeException();
        }

        public override SqlSelect Select { get; protected set; }

        public override OnDemandExternalResults ExternalResults => this.MainSource.ExternalResults;
        public override ConnectionInformation OnDemandConnection => this.MainSource.OnDemandConnection;

        public override IDictionary<DrillDownKey, ITypedExpression<ISqlExpression>> ProcessDrillDowns => this.MainSource.ProcessDrillDowns;

        protected override void ChangeSourceCore(DBMappingSourceBase rootSource) {
            throw RootSourceChangeException();
        }

        protected override ITypedExpression<ISqlExpression> GetFieldCore(string fieldId, string? sourceAliasOrName) {
            // Cache hits only come from the wrapper path, where each field is added once as a
            // column and aliased.
            if (this.Fields.TryGetValue((fieldId, sourceAliasOrName), out var result)) {
                return result;
            }

            // Calendar dimensions win over main-source fields with the same id.
            if (this.Dimensions.ContainsKey(fieldId)) {
                return GetDimension(fieldId);
            }

            var field = this.MainSource.GetField(fieldId, sourceAliasOrName);
            // Without a wrapper select the raw field is returned uncached and no column is added to
            // the inner select.
            if (this.WrapperSelect == null) {
                return field;
            }

            // The column goes on the inner select, and the alias exposes it to the wrapper; the
            // cache below keeps the column from being added a second time for the same key.
            this.MainSource.Select.AddColumn(field.Expression);
            result = TypedExpression.Alias(field, this.MainSource.Select);
            this.Fields.Add((fieldId, sourceAliasOrName), result);
            return result;
        }

        protected override FieldInfo? GetFieldInfoCore(string dimensionId, bool checkRequired = true) {
            // An empty requested set allows every dimension. A non-empty set hides unlisted ids,
            // including calendar dimensions, unless checkRequired is false.
            if (checkRequired && RequestedDimensions.Any() && !RequestedDimensions.Contains(dimensionId)) {
                return null;
            }

            if (this.Dimensions.TryGetValue(dimensionId, out var result)) {
                return result;
            }

            var found = this.MainSource.GetFieldInfo(dimensionId, checkRequired);
            if (this.WrapperSelect == null || found == null) {
                return found;
            }

            // A derived dimension has no direct field, so its expression is built from the
            // transformation and typed by the derived meta type.
            var field = found.Field ?? this.MainSource.GetExpression(found.Derived!.TransformationExpression, null).Typed(found.Derived!.MetaType(true));
            this.MainSource.Select.AddColumn(field.Expression);
            var fieldInfo = new FieldInfo(TypedExpression.Alias(field, this.MainSource.Select), null, found.Transform);
            // Storing the aliased info means later lookups of this id return it directly, and
            // GetFieldCore then routes the id through GetDimension.
            this.Dimensions.Add(dimensionId, fieldInfo);
            return fieldInfo;
        }

        /// <summary>
        /// Shared by both property setters and ChangeSourceCore, so every route that would replace
        /// the root source fails the same way.
        /// </summary>
        static Exception RootSourceChangeException() => new InvalidOperationException($"{nameof(OnDemandQuerySourceWithCustomCalendar)} does not support root source change.");
    }
}
