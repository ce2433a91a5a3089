/*
 * Splits a DB mapping document into two clones so data can be staged through a temp table. The
 * data-load clone loads raw columns. The readers clone has one root source that reads those
 * columns back from a table named TempLoadTable and recomputes qualifying derived fields there.
 * Visit(document) walks each dimension's mapped fields and moves the qualifying ones. The
 * FieldOperand override rewrites each moved expression to read temp-table columns, adding load
 * dimensions as needed. A visitor instance accumulates state in its properties, so each public
 * entry point creates a fresh one per document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DashboardServer
{
    internal sealed class InternalCalculationVisitor : StatementVisitor
    {
        /// <summary>
        /// Also serves as the table alias that marks an operand as already redirected to the temp
        /// table.
        /// </summary>
        private const string TempLoadTable = "TempLoadTable";

        /// <summary>
        /// Builds the readers source as a new table with a fresh Guid, on a data source named
        /// DataDB over the project's DeployConnection. Visit fills in its fields, derived fields
        /// and links.
        /// </summary>
        private InternalCalculationVisitor(Project project)
        {
            Project = project ?? throw new ArgumentNullException(nameof(project));

            ReadersSourceTable = new DataSourceTable { Id = Guid.NewGuid(), Name = TempLoadTable };
            var tableReference = new DocumentReference<DataSourceTable>(ReadersSourceTable);
            DocumentReference<DataSource> dataSourceReference = new DocumentReference<DataSource>(new DataSource("DataDB", Project.DeployConnection));
            ReadersMappingSource = new DBMappingDataSource
            {
                SourceDocument = tableReference,
                DataSource = dataSourceReference,
            };
        }

        private Project Project { get; }

        private IDBMappingDocument SourceDocument { get; set; }
        
        private IDBMappingDocument DataLoadDocument { get; set; }

        private IDBMappingDocument ReadersDocument { get; set; }

        /// <summary>
        /// Set once any derived field is moved to the readers document.
        /// </summary>
        private bool HasInternalCalculations { get; set; }

        private DataSourceTable ReadersSourceTable { get; }

        private DBMappingSourceBase ReadersMappingSource { get; }

        /// <summary>
        /// Runs one visit and hands the original, data-load and readers documents to
        /// TempTableDataMapper.
        /// </summary>
        public static TempTableDataMapper CreateMapper(Project project, IDBMappingDocument sourceDocument)
        {
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (sourceDocument is null)
            {
                throw new ArgumentNullException(nameof(sourceDocument));
            }

            InternalCalculationVisitor visitor = new InternalCalculationVisitor(project);

            visitor.Visit(sourceDocument);

            return new TempTableDataMapper(project, sourceDocument, visitor.DataLoadDocument, visitor.ReadersDocument, visitor.HasInternalCalculations);
        }

        /// <summary>
        /// Runs the same visit but exposes only the data-load document, returning whether any field
        /// was moved.
        /// </summary>
        public static bool HasInternalCalculationFields(Project project, IDBMappingDocument sourceDocument, out IDBMappingDocument resultDocument)
        {
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (sourceDocument is null)
            {
                throw new ArgumentNullException(nameof(sourceDocument));
            }

            InternalCalculationVisitor visitor = new InternalCalculationVisitor(project);

            visitor.Visit(sourceDocument);
            resultDocument = visitor.DataLoadDocument;

            return visitor.HasInternalCalculations;
        }

        private void Visit(IDBMappingDocument document)
        {
            SourceDocument = document;
            // Both clones are edited below while SourceDocument is only read, so the caller's
            // document is left as is.
            DataLoadDocument = document.DeepClone();
            ReadersDocument = document.DeepClone();
            // The readers mapping is replaced entirely, so readers see only the temp table source.
            ReadersDocument.DBMapping = new DataDefs.DocumentModels.DBMappings.DBMapping
            {
                RootSources = { ReadersMappingSource },
            };

            // With external connections present, no derived field is moved and every dimension is
            // read back as a plain column.
            var hasExternalConnections = HasExternalConnections(document);
            foreach (var dimension in SourceDocument.Items)
            {
                foreach (var next in SourceDocument.DBMapping.FindMappedElement(dimension))
                {
                    IDBField dbField = next.Item1;
                    // A field qualifies only if it has no R function and is flagged
                    // InternalCalculation or calls a business calendar function.
                    if (!hasExternalConnections && dbField is DerivedField derivedField && !derivedField.HasRFunction())
                    {
                        if (derivedField.InternalCalculation ||
                            BusinessCalendarCheckVisitor.HasBusinessCalendarFunction(derivedField))
                        {
                            HasInternalCalculations = true;
                            // The rewritten copy is computed by the readers, and the dimension is
                            // removed from the data-load document so it is not also loaded.
                            DerivedField modifiedField = ModifyDerivedField(derivedField);
                            ReadersMappingSource.DerivedFields.Add(modifiedField);
                            MappingSourceLink link = new MappingSourceLink(modifiedField.Id, dimension.Id);
                            ReadersMappingSource.Links.Add(link);

                            RemoveDimension(DataLoadDocument, dimension);

                            // Skips the plain-column link below for this dimension.
                            continue;
                        }
                    }

                    string newFieldName = dimension.DBName;

                    // Non-qualifying fields are read back under the dimension's DBName. The link
                    // is added only if nothing targets the dimension yet, so a dimension with
                    // several mapped elements gets one link.
                    AddFieldIfNotExist(ReadersSourceTable, newFieldName, dimension.Type);
                    if (ReadersMappingSource.Links.All(link => link.TargetItem != dimension.Id))
                    {
                        MappingSourceLink secondPartLink = new MappingSourceLink(newFieldName, dimension.Id);
                        ReadersMappingSource.Links.Add(secondPartLink);
                    }
                }
            }
        }

        /// <summary>
        /// Works on a deep clone so the source field's expression is untouched. The FieldOperand
        /// override below redirects each field operand it reaches. The new field has
        /// InternalCalculation cleared.
        /// </summary>
        private DerivedField ModifyDerivedField(DerivedField sourceField)
        {
            if (sourceField is null)
            {
                throw new ArgumentNullException(nameof(sourceField));
            }

            MathExpression expression = DeepClone(sourceField.TransformationExpression);
            Visit(expression);
            return new DerivedField(expression, sourceField.ValueType, sourceField.Name)
            {
                InternalCalculation = false,
            };
        }

        /// <summary>
        /// Redirects a field operand to a temp-table column. Operands already aliased to
        /// TempLoadTable are left alone, so a second visit changes nothing.
        /// </summary>
        public override void Visit(FieldOperand eventFieldOperand)
        {
            if (eventFieldOperand is null)
            {
                throw new ArgumentNullException(nameof(eventFieldOperand));
            }

            if (eventFieldOperand.TableAlias == TempLoadTable)
            {
                return;
            }

            var foundField = DataLoadDocument.DBMapping.FindField(eventFieldOperand.TableAlias, eventFieldOperand.FieldId);
            var dbField = foundField.Item1;
            var dbMappingSource = foundField.Item3;
            // If the field already feeds a dimension through an untransformed link, that
            // dimension's DBName is reused as the column name.
            var existingLink = dbMappingSource.Links.FirstOrDefault(link => link.SourceField == dbField.Id && !link.HasTransformation());
            string newFieldName = existingLink != null ? DataLoadDocument.Items.FirstOrDefault(item => item.Id == existingLink.TargetItem)?.DBName : null;
            // Otherwise the field is loaded under a new dimension named after the field id with a
            // numeric suffix. For example, with Amount and Amount_0 taken, the name tries Amount,
            // then Amount_0, then settles on Amount_1.
            if (newFieldName is null)
            {
                // WE want to look on fields in the document because a dimension can overwrite the field name
                int i = 0;
                newFieldName = dbField.Id;
                while (DataLoadDocument.Items.Contains(newFieldName))
                {
                    newFieldName = $"{dbField.Id}_{i++}";
                }

                DimensionItem item = new DimensionItem
                {
                    Id = newFieldName,
                    DBName = newFieldName,
                    Type = dbField.Type.GetValueOrDefault(),
                };
                var link = new MappingSourceLink(dbField.Id, item.Id);
                dbMappingSource.Links.Add(link);
                DataLoadDocument.Items.Add(item);
            }

            // The column is added to the readers table whether the name was reused or new, and the
            // operand then points at it.
            AddFieldIfNotExist(ReadersSourceTable, newFieldName, dbField.Type);
            eventFieldOperand.FieldId = newFieldName;
            eventFieldOperand.TableAlias = TempLoadTable;
        }

        /// <summary>
        /// Matches on id only, so a later call with another type keeps the first field's type.
        /// </summary>
        private static void AddFieldIfNotExist(DataSourceTable table, string id, ETypeKind? type)
        {
            if (table is null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            if (table.Fields.All(item => item.Id != id))
            {
                DataSourceField readerField = new DataSourceField(id, type); 
                table.Fields.Add(readerField);
            }
        }

        private static void RemoveDimension(IDBMappingDocument document, DimensionItem dimension)
        {
            if (document is null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (dimension is null)
            {
                throw new ArgumentNullException(nameof(dimension));
            }

            // The matches are copied into a list before links are removed, so removal does not
            // alter a sequence still being read.
            var mappings = document.DBMapping.FindMapping(dimension).ToList();
            foreach (var (_, source, mappingItem) in mappings)
            {
                source.Links.Remove(mappingItem);
            }

            document.Items.Remove(dimension.Id);
        }

        /// <summary>
        /// Reports whether an expression contains a DateAdd-business, DateDiff-business or
        /// IsBusinessDate operand. Once one is found, further statement and expression visits
        /// return at once.
        /// </summary>
        private sealed class BusinessCalendarCheckVisitor : StatementVisitor
        {
            private BusinessCalendarCheckVisitor()
            {
            }

            private bool HasBusinessCalendar { get; set; }

            public static bool HasBusinessCalendarFunction(DerivedField derivedField)
            {
                if (derivedField is null)
                {
                    throw new ArgumentNullException(nameof(derivedField));
                }

                BusinessCalendarCheckVisitor visitor = new BusinessCalendarCheckVisitor();
                visitor.Visit(derivedField.TransformationExpression);
                return visitor.HasBusinessCalendar;
            }

            public override void Visit(BaseStatement statement)
            {
                if (HasBusinessCalendar)
                {
                    return;
                }

                base.Visit(statement);
            }

            public override void Visit(MathExpression mathExpression)
            {
                if (HasBusinessCalendar)
                {
                    return;
                }

                base.Visit(mathExpression);
            }

            public override void Visit(DateAddBusinessFunctionOperand operand)
            {
                HasBusinessCalendar = true;
            }

            public override void Visit(DateDiffBusinessFunctionOperand operand)
            {
                HasBusinessCalendar = true;
            }

            public override void Visit(IsBusinessDateFunctionOperand operand)
            {
                HasBusinessCalendar = true;
            }
        }

        private static MathExpression DeepClone(MathExpression expression)
        {
            return CloneUtils.DeepCloneOrNull(expression, typeof(ConstantDocument));
        }

        /// <summary>
        /// Compares the first connection against all of them. An empty list gives false. Three
        /// connections where only the third cannot share a single query with the first give true.
        /// </summary>
        public static bool HasExternalConnections(IDBMappingDocument document)
        {
            var connections = GetAllConnections(document).ToList();
            return connections.Count != 0 && !connections.All(connection => QueryExtensions.CanMakeSingleQuery(connections[0], connection));
        }

        /// <summary>
        /// Only sources whose source document is a DataSourceTable count; each one's data source
        /// connection containers are flattened into their connections.
        /// </summary>
        private static IEnumerable<DBCore.ConnectionInformation> GetAllConnections(IDBMappingDocument document)
        {
            return document.AllSources()
                .Select(source => (source, dataSourceTable: source.SourceDocument.Document as DataSourceTable))
                .Where(b => b.dataSourceTable != null)
                .Select(b => (b.source, dataSource: b.source.GetDataSource()))
                .SelectMany(b => b.dataSource.Connections, (_, container) => container.Connection);
        }
    }
}
