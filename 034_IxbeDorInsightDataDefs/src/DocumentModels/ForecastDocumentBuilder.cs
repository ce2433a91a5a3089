#region

using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DatabaseManager;

#endregion

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    ///     Builds behavior of the forecast document.
    /// </summary>
    internal class ForecastDocumentBuilder : DocumentBuilderBase<ForecastMetric>
    {
        #region Constants and Fields

        /// <summary>
        /// Appended to the forecast's name to form the name of a newly created error metric, so a
        /// forecast named "Sales" gets "Sales_Error".
        /// </summary>
        private const string ErrorSubMetricSuffix = "_Error";

        #endregion



        #region Methods

        #region Protected Methods

        /// <summary>
        ///     Gets document reference infos from document.
        /// </summary>
        /// <param name="document">The document with needed information.</param>
        /// <param name="storage">The document storage, where may be needed information.</param>
        /// <returns>The references of the document.</returns>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ForecastMetric document,
                                                                                   IDocumentStorage storage)
        {
            // The forecast always references the standard metric it forecasts, so that metric is
            // recorded as a dependency of this document.
            yield return new DocumentReferenceInfo(document.BasedOnDocument);
        }

        /// <summary>
        ///     Gets One dimentional collection ob <see cref="DocumentAttribute" /> instances, associated with given document.
        /// </summary>
        /// <param name="typedDocument">The document to process.</param>
        /// <returns>One dimentional collection ob <see cref="DocumentAttribute" /> instances.</returns>
        protected override List<DocumentAttribute> InternalGetAttributes(ForecastMetric typedDocument)
        {
            var result = new List<DocumentAttribute>();
            // The table name attribute is only emitted when a database name is set; a blank or
            // whitespace name yields an empty attribute list.
            if (!string.IsNullOrWhiteSpace(typedDocument.DBName))
            {
                result.Add(new DocumentAttribute("TableName", typedDocument.DBName));
            }

            return result;
        }

        /// <summary>
        ///     Is called before document to be saved.
        ///     This call is done before validation process, so if throw exception, document will be rejected to save.
        /// </summary>
        /// <param name="document">The document to process.</param>
        /// <param name="storage">The storage where document is placed.</param>
        /// <param name="user">The current user.</param>
        protected override void InternalBeforeSave(ForecastMetric document, IDocumentStorage storage, User user)
        {
            // The based-on metric must load here, because its storage settings, dimensions and the
            // error statement below all depend on it.
            var basedOnMetric = storage.LoadDocument<StandardMetric>(document.BasedOnDocument);

            // The forecast shares the based-on metric's storage settings object when one exists,
            // so the mode change on the next line also applies to that instance.
            document.StorageSettings = basedOnMetric.StorageSettings ?? new DocumentStorageSettings();
            document.StorageSettings.SaveToMetricsMart = EEventSavingMode.Save;

            // Adds the virtual "Data set" dimension once; the Contains check keeps repeated saves
            // from adding it again.
            if (!document.Dimensions.Contains("Data set"))
            {
                document.Dimensions.Add(new MetricDimensionItem
                {
                    IsVirtual = true,
                    Type = ETypeKind.String,
                    DBName = "Data_set",
                    Id = "Data set",
                    DisplayName = "Data set",
                    Length = 15
                });
            }

            DerivedMetric derivedMetric;
            // Reuses the existing error metric when it can still be loaded, so its id stays stable
            // across saves; otherwise a new one is created with a fresh id.
            if (document.ErrorMetric == null ||
                !storage.TryLoadDocument(document.ErrorMetric.Id, document.ErrorMetric.Name, out derivedMetric))
            {
                derivedMetric = new DerivedMetric();
                derivedMetric.Id = Guid.NewGuid();
                derivedMetric.Name = document.Name + ErrorSubMetricSuffix;
                document.ErrorMetric = new DocumentReference<DerivedMetric>(derivedMetric);

                // Only a newly created error metric gets the "Number" format; a reused one keeps
                // whatever format it already has.
                derivedMetric.ResultFormat = new InsightObjectReference<Format>(Guid.Empty, "Number");
            }

            // These ids tie each operand in the error expression to its dimension mapping in
            // AllDimensionsInfo below, so the two must stay in step.
            var operandId00 = Guid.NewGuid();
            var operandId02 = Guid.NewGuid();
            // The statement is (basedOn - forecast)^2, the squared forecast error. For example, an
            // actual value of 12 and a forecast of 9 give 9.
            BaseExpressionElement[] elements =
            {
                new SQLFunctionOperand
                {
                    Name = "POWER",
                    Arguments = new List<string> {"expression", "power"},
                    ArgumentsStatements = new List<BaseStatement>
                    {
                        new MathExpression(new BaseExpressionElement[]
                            {
                            new AnotherKPIOperand {Metric = new DocumentReference<Metric>(basedOnMetric), Id = operandId00},
                            new Operator(EOperatorType.Subtraction),
                            new AnotherKPIOperand {Metric = new DocumentReference<Metric>(document), Id = operandId02}
                            }),
                        new MathExpression(new[] {new Constant("2", ETypeKind.Float)})
                    }
                }
            };
            // The statement and dimensions are rebuilt on every save, even for a reused error
            // metric, so they follow the current forecast definition.
            derivedMetric.Statement = new MathExpression(elements);
            derivedMetric.Dimensions.Clear();

            derivedMetric.Dimensions.Add(document.Dimensions.Where(item => item.Purpose == DimensionPurpose.Dimension));

            // The actual-value operand keeps only those based-on dimensions that the forecast also
            // has.
            var dimensions = new DimensionIdCollection(from item in basedOnMetric.Dimensions
                                                       where item.Purpose == DimensionPurpose.Dimension &&
                                                             document.Dimensions.Contains(item.Id)
                                                       select item.Id);
            derivedMetric.AllDimensionsInfo.Add(new DerivedMetricDimensionInfo
            {
                OperandId = operandId00,
                Dimensions = dimensions
            });

            derivedMetric.AllDimensionsInfo.Add(new DerivedMetricDimensionInfo
            {
                OperandId = operandId02,
                Dimensions = new DimensionIdCollection(from item in document.Dimensions
                                                       where item.Purpose == DimensionPurpose.Dimension
                                                       select item.Id)
            });

            // Keeps the error metric in the same parent as the forecast.
            derivedMetric.ParentId = document.ParentId;
            // Attaches the built metric to the reference so InternalAfterSave can save it after
            // the forecast is committed.
            document.ErrorMetric.Document = derivedMetric;
        }

        /// <summary>
        ///     Is called after document was saved.
        ///     This call is done after commiting the transaction, so no exceptions need to be handled here
        /// </summary>
        /// <param name="document">The document to process.</param>
        /// <param name="storage">The storage where document is placed.</param>
        /// <param name="user">The current user.</param>
        protected override void InternalAfterSave(ForecastMetric document, IDocumentStorage storage, User user)
        {
            // Saves the error metric only after the forecast is committed. A failure here does not
            // roll back the forecast.
            storage.SaveDocument(document.ErrorMetric.Document, user);
        }

        /// <summary>
        ///     Creates the storage table updates for the forecast metric.
        /// </summary>
        /// <param name="newDocument">The new version of the document.</param>
        /// <param name="oldDocument">The previous version of the document.</param>
        /// <param name="connection">The database connection.</param>
        /// <param name="supportedLocales">The supported locales.</param>
        /// <param name="collection">The document storage.</param>
        /// <param name="cdap">The additional check parameters.</param>
        public override CheckResponse CreateUpdates(IIdentifiable newDocument,
                                                    IIdentifiable oldDocument,
                                                    ConnectionInformation connection,
                                                    LocaleCollection supportedLocales,
                                                    IDocumentStorage collection,
                                                    CheckDocumentAdditionParameters cdap)
        {
            // The old document may be missing or of another type; in that case oldMetric is null
            // and it is passed on as null.
            var fm = newDocument as ForecastMetric;
            var oldMetric = oldDocument as ForecastMetric;

            if (fm == null)
            {
                throw new ArgumentException("NewDocument must be a ForecastMetric type");
            }

            // Uses the caller's index list when one is given, which avoids querying the connection
            // for all index names.
            IndexCollection indices = cdap.IndexCollection ?? ConnectionManager.GetAllIndexName(connection, null);
            var updater = new TableUpdater();
            IDataAccessService dasp;
            // The return value is ignored, so dasp may be null when it reaches the updater.
            GlobalServiceProvider.TryGetService(out dasp);
            updater.CreateUpdater(fm, oldMetric, dasp, connection, indices, cdap);
            return new CheckResponse(updater);
        }

        #endregion

        #endregion
    }
}
