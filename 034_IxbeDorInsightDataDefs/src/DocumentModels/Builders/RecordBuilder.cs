/*
 * Prepares record documents for storage. Attributes gain a flag for records that are not stored to
 * the database. Before a save, every join tree is walked depth first, and the parameters of joins
 * to web service methods are rebuilt from their join conditions, with values read from the parent
 * source's fields. When updates are computed, the record's table updates are built, and changed
 * dimension properties are pushed into deep clones of dependent metric pools, whose own checked
 * updates are merged into the same response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class RecordBuilder : DBMappingDocumentBuilder
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DataRowMapper));

        public override List<DocumentAttribute> GetAttributes(IIdentifiable document, LocaleCollection supportedLocales)
        {
            List<DocumentAttribute> attributes = base.GetAttributes(document, supportedLocales);
            // RecordVirtual is the inverse of StoreDataToDatabase, so a record not kept in the
            // database reports "True"; the cast throws InvalidCastException for a document that is
            // not a RecordDocument.
            bool virtualType = !((RecordDocument)document).StoreDataToDatabase;
            attributes.Add(new DocumentAttribute("RecordVirtual", virtualType.ToString(), null));
            return attributes;
        }

        public override void ProcessBeforeSave(IIdentifiable document, IDocumentStorage storage, User user)
        {
            // Any exception from the join walk is logged as a warning and swallowed, so it does
            // not stop the save; documents other than RecordDocument pass through unchanged.
            try
            {
                if (document is RecordDocument recDocument)
                    foreach (DBMappingSourceBase source in recDocument.DBMapping.RootSources)
                        UpdateImpl(source, null);
            }
            catch (Exception e) { _logger.Warn(e); }
        }

        /// <summary>
        /// Pre-order recursion: a source is updated before its children, and each child receives it
        /// as parent, while root sources get a null parent.
        /// </summary>
        private void UpdateImpl(DBMappingSourceBase joinedSource, DBMappingSourceBase parentSource)
        {
            UpdateWSAdditionalParams(joinedSource, parentSource);
            foreach (DBMappingSourceBase source in joinedSource.JoinedSources)
                UpdateImpl(source, joinedSource);
        }

        /// <summary>
        /// Updates the additional params for the web service join (which are required for working with them)
        /// </summary>
        /// <param name="joinedSource"></param>
        /// <param name="parentSource"></param>
        /// <returns> True if this is the web service join. Otherwise - false</returns>
        private bool UpdateWSAdditionalParams(DBMappingSourceBase joinedSource, DBMappingSourceBase parentSource)
        {
            MathExpression expression = joinedSource.JoinCondition as MathExpression;
            // Only joins whose source document is a DataSourceWSMethod and whose condition is a
            // MathExpression are rebuilt; any other join keeps its existing AdditionalParameters.
            if (!(joinedSource.SourceDocument.Document is DataSourceWSMethod) || expression == null)
                return false;
            joinedSource.AdditionalParameters.Clear();
            FieldOperand source = null;
            FieldOperand field = null;
            BaseExpressionElement constant = null;
            // The expression is scanned as a flat list in which And/Or operators end a clause.
            // Within a clause, a field matching the joined source's alias becomes source, a field
            // of another table becomes field, and the last constant is kept. For example, WS.Id =
            // Orders.CustId AND WS.Region = 'EU' emits a parameter for WS.Id at the And and one
            // for WS.Region after the loop.
            foreach (BaseExpressionElement element in expression.ExpressionElements)
            {
                FieldOperand fieldOperand = element as FieldOperand;
                Constant constantOperand = element as Constant;
                if (fieldOperand != null)
                    if (fieldOperand.TableAlias.Equals(joinedSource.AliasOrName))
                        source = fieldOperand;
                    else
                        field = fieldOperand;

                if (constantOperand != null)
                    constant = constantOperand;

                if (element is Operator operand && (operand.OperatorType == EOperatorType.And || operand.OperatorType == EOperatorType.Or))
                {
                    if (field != null && source != null)
                        InsertAdditionalParam(parentSource, joinedSource, constant, source, field);
                    // Only source and constant are reset at a clause boundary; field keeps its
                    // value, so a later clause with just a joined-source field and a constant
                    // still emits a parameter.
                    constant = null;
                    source = null;
                }
            }
            if (field != null && source != null)
                InsertAdditionalParam(parentSource, joinedSource, constant, source, field);
            return true;
        }

        /// <summary>
        /// Called with the joined-source operand as field and the other table's operand as
        /// sourceField, so the parameter is named after the joined-source field id and its value
        /// refers to a parent source column.
        /// </summary>
        private void InsertAdditionalParam(DBMappingSourceBase source, DBMappingSourceBase joinedSource,
            BaseExpressionElement constant, FieldOperand field, FieldOperand sourceField)
        {
            MathExpression newExpression = new MathExpression(field.Name);
            Constant con = constant as Constant;
            string representation = "";
            if (sourceField != null)
            {
                // A derived field of the parent source takes precedence over a table column with
                // the same id; the parent's document must be an IDBTable or the cast throws.
                IDBField sourceDBField = source.DerivedFields.Contains(sourceField.FieldId) ? source.DerivedFields[sourceField.FieldId] : ((IDBTable)source.SourceDocument.Document).GetFieldById(sourceField.FieldId);
                representation = LightQueryUtils.ParameterRepresentation(sourceDBField, (IDBTable)source.SourceDocument.Document);
            }
            // A constant in the clause overrides the field representation, so a literal comparison
            // passes the literal itself.
            if (con != null)
                representation = con.Representation;
            CustomQueryParameterOperand extColumn = new CustomQueryParameterOperand(new CustomQueryParameter(ECustomQueryParameter.ExternalDataBaseTableField, null, representation));
            newExpression.Add(extColumn);

            // Keeps one parameter per field id, with the last clause winning.
            joinedSource.AdditionalParameters.RemoveAll(pair => pair.Name.Equals(field.FieldId));
            joinedSource.AdditionalParameters.Add(new DocumentModels.DBMappings.AdditionalParameters(field.FieldId, newExpression));
        }

        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, LocaleCollection supportedLocales, IDocumentStorage storage, CheckDocumentAdditionParameters cdap)
        {
            RecordDocument newDoc = newDocument as RecordDocument;
            RecordDocument oldDoc = oldDocument as RecordDocument;

            // A null or non-record oldDocument is treated as a new record with no dimension
            // changes to propagate.
            if (newDoc == null) throw new ArgumentException("NewDocument must be a RecordDocument type");

            TableUpdater updater = new TableUpdater();
            IDataAccessService service = GlobalServiceProvider.GetService<IDataAccessService>();
            updater.CreateUpdater(newDoc, oldDoc, service, connection, cdap.IndexCollection ??
                                    ConnectionManager.GetAllIndexName(connection), cdap);

            CheckResponse response = new CheckResponse(updater);
            if (oldDoc != null)
            {
                Dictionary<string, Pair<List<UpdateItem>, DimensionItem>> dimensionUpdates =
                    BuilderUtils.CollectModifiedDimension(cdap, newDoc, oldDoc);
                if (dimensionUpdates.Count > 0)
                {
                    IEnumerable<MetricPool> documents = storage.GetDependedDocument(newDocument).FindAll(identifiable => identifiable is MetricPool).Cast<MetricPool>();
                    foreach (MetricPool oldMetricPool in documents)
                    {
                        // Edits go to a deep clone so the stored pool stays unchanged and can
                        // serve as the old document when the clone is checked.
                        MetricPool mp = CloneUtils.DeepClone<MetricPool>(oldMetricPool);
                        List<MetricDimensionItem> dimensions =
                            oldMetricPool.Template.Dimensions.Cast<MetricDimensionItem>()
                                        .Where(item => item.Purpose == DimensionPurpose.Dimension && item.Inherited)
                                        .ToList();
                        UpdateItem updateItem = new UpdateItem(oldMetricPool.Name, EDatabaseUpdateOperation.Change, EDatabaseItem.Property);
                        foreach (MetricDimensionItem dimension in dimensions)
                        {
                            var mapping = oldMetricPool.Template.DBMapping
                                .FindMappedElement(dimension).FirstOrDefault();
                            // A dimension changes only when its first mapped element is a
                            // DimensionItem of a RecordDocument with this record's name, and that
                            // item's id is among the modified dimensions.
                            if (mapping != null && mapping.Item2 is RecordDocument && mapping.Item1 is DimensionItem &&
                                ((RecordDocument)mapping.Item2).Name == newDoc.Name &&
                                dimensionUpdates.ContainsKey(((DimensionItem)mapping.Item1).Id))
                            {
                                var dimensionItem = dimensionUpdates[((DimensionItem)mapping.Item1).Id];
                                updateItem.ChildItems.AddRange(dimensionItem.First);
                                BuilderUtils.ChangeDimensionProperties(mp, dimension, dimensionItem);
                            }
                        }

                        TableUpdater metaUpdater = new TableUpdater(oldMetricPool.Id, oldMetricPool.Name);

                        metaUpdater.Updates.Add(updateItem);
                        response.SetTableUpdates(metaUpdater);
                        MetricPool oldDocument2Use = oldMetricPool;
                        // A pre-change copy of the pool recorded by the caller for a dimension id
                        // change replaces the stored pool as the old document.
                        if (cdap.ChangeDimensionIdOldDocuments != null && cdap.ChangeDimensionIdOldDocuments.ContainsKey(oldMetricPool.Id) && cdap.ChangeDimensionIdOldDocuments[oldMetricPool.Id] is MetricPool)
                            oldDocument2Use = cdap.ChangeDimensionIdOldDocuments[oldMetricPool.Id] as MetricPool;
                        // cdap is shared and mutated here, so OldDoc, IndexCollection and
                        // Information keep the last pool's values after the method returns.
                        cdap.OldDoc = oldDocument2Use;
                        cdap.IndexCollection = cdap.IndexCollection ?? ConnectionManager.GetAllIndexName(connection);
                        cdap.Information = connection;
                        // The clone is checked like any other document, and each table update it
                        // yields is merged into this record's response.
                        CheckResponse metaResponse = storage.CheckDocumentBeforeSave(mp, cdap);
                        metaResponse.Updates.ForEach(response.SetTableUpdates);
                    }
                }
            }
            response.GetMessage();
            return response;
        }
    }
}
