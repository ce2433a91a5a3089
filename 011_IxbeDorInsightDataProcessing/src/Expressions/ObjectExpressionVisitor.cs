using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    #region Contract

    /// <summary>
    ///     Represents a visitor that visits the nodes of an object expression and returns an accumulated result.
    /// </summary>
    /// <typeparam name="TResult">
    ///     The type of the result.
    /// </typeparam>
    public abstract class ObjectExpressionVisitor<TResult>
    {
        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ObjectExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnExpressionVisiting(ObjectExpression expression, out bool continueVisiting)
        {
            // The root hook proceeds by default. Every type-specific Visiting hook ends here
            // unless an override along the chain breaks it.
            continueVisiting = true;
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ObjectExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnExpressionVisited(ObjectExpression expression)
        {
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="MetadataItemExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnMetadataItemVisiting(MetadataItemExpression expression, out bool continueVisiting)
        {
            // Metadata items chain to the root hook. An override of this method that does not call
            // base cuts off OnExpressionVisiting for record fields, metric dimensions, process
            // properties and process attributes.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="MetadataItemExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnMetadataItemVisited(MetadataItemExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessFilterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessFilterVisiting(ProcessFilterExpression expression, out bool continueVisiting)
        {
            // Every process filter kind chains through here. Overriding without calling base hides
            // those nodes from OnExpressionVisiting.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessFilterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessFilterVisited(ProcessFilterExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="UnaryExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnUnaryVisiting(UnaryExpression expression, out bool continueVisiting)
        {
            // Not, IsNull, IsNotNull, BitwiseNot, Plus and Minus all chain through this hook.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="UnaryExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnUnaryVisited(UnaryExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="BinaryExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnBinaryVisiting(BinaryExpression expression, out bool continueVisiting)
        {
            // All comparison, logical, arithmetic and bitwise binary nodes chain through this
            // hook.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="BinaryExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnBinaryVisited(BinaryExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="FunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnFunctionVisiting(FunctionExpression expression, out bool continueVisiting)
        {
            // All function kinds chain through this hook before reaching the root hook.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="FunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnFunctionVisited(FunctionExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="StoredDocumentExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnStoredDocumentVisiting(StoredDocumentExpression expression, out bool continueVisiting)
        {
            // Stored constants, stored parameters and custom calendars chain through this hook.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="StoredDocumentExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnStoredDocumentVisited(StoredDocumentExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="NullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnNullVisiting(NullExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="NullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitNull(NullExpression expression)
        {
            // The default leaf visit does nothing, so a leaf adds no result to the stack unless a
            // derived walker overrides this method or VisitDefault.
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="NullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnNullVisited(NullExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="TrueExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnTrueVisiting(TrueExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="TrueExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitTrue(TrueExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="TrueExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnTrueVisited(TrueExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="FalseExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnFalseVisiting(FalseExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="FalseExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitFalse(FalseExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="FalseExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnFalseVisited(FalseExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ConstantExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnConstantVisiting(ConstantExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ConstantExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitConstant(ConstantExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ConstantExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnConstantVisited(ConstantExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="DirectExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnDirectVisiting(DirectExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="DirectExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitDirect(DirectExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="DirectExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnDirectVisited(DirectExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="DatabaseColumnExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnDatabaseColumnVisiting(DatabaseColumnExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="DatabaseColumnExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitDatabaseColumn(DatabaseColumnExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="DatabaseColumnExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnDatabaseColumnVisited(DatabaseColumnExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ExternalParameterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnExternalParameterVisiting(ExternalParameterExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ExternalParameterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitExternalParameter(ExternalParameterExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ExternalParameterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnExternalParameterVisited(ExternalParameterExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="StoredConstantExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnStoredConstantVisiting(StoredConstantExpression expression, out bool continueVisiting)
        {
            // This is a two-level chain: StoredDocument, then Expression. A skip decided by either
            // level applies here.
            OnStoredDocumentVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="StoredConstantExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitStoredConstant(StoredConstantExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="StoredConstantExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnStoredConstantVisited(StoredConstantExpression expression)
        {
            // The Visited hooks mirror the Visiting chain, so category overrides see both the
            // start and the end of each node.
            OnStoredDocumentVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="StoredParameterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnStoredParameterVisiting(StoredParameterExpression expression, out bool continueVisiting)
        {
            OnStoredDocumentVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="StoredParameterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitStoredParameter(StoredParameterExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="StoredParameterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnStoredParameterVisited(StoredParameterExpression expression)
        {
            OnStoredDocumentVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="CustomCalendarExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnCustomCalendarVisiting(CustomCalendarExpression expression, out bool continueVisiting)
        {
            OnStoredDocumentVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="CustomCalendarExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitCustomCalendar(CustomCalendarExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="CustomCalendarExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnCustomCalendarVisited(CustomCalendarExpression expression)
        {
            OnStoredDocumentVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="RecordFieldExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnRecordFieldVisiting(RecordFieldExpression expression, out bool continueVisiting)
        {
            // RecordField chains to MetadataItem and then to Expression.
            OnMetadataItemVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="RecordFieldExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitRecordField(RecordFieldExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="RecordFieldExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnRecordFieldVisited(RecordFieldExpression expression)
        {
            OnMetadataItemVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="MetricDimensionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnMetricDimensionVisiting(MetricDimensionExpression expression, out bool continueVisiting)
        {
            OnMetadataItemVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="MetricDimensionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitMetricDimension(MetricDimensionExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="MetricDimensionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnMetricDimensionVisited(MetricDimensionExpression expression)
        {
            OnMetadataItemVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessPropertyExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessPropertyVisiting(ProcessPropertyExpression expression, out bool continueVisiting)
        {
            OnMetadataItemVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ProcessPropertyExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitProcessProperty(ProcessPropertyExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessPropertyExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessPropertyVisited(ProcessPropertyExpression expression)
        {
            OnMetadataItemVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessAttributeExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessAttributeVisiting(ProcessAttributeExpression expression, out bool continueVisiting)
        {
            OnMetadataItemVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ProcessAttributeExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitProcessAttribute(ProcessAttributeExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessAttributeExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessAttributeVisited(ProcessAttributeExpression expression)
        {
            OnMetadataItemVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="NewVariableExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnNewVariableVisiting(NewVariableExpression expression, out bool continueVisiting)
        {
            // Variable definitions skip any category hook and go straight to the root hook.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="NewVariableExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnNewVariableVisited(NewVariableExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="KnownVariableExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnKnownVariableVisiting(KnownVariableExpression expression, out bool continueVisiting)
        {
            // Variable references also go straight to the root hook.
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="KnownVariableExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnKnownVariableVisited(KnownVariableExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="MetricInDerivedMetricExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnMetricInDerivedMetricVisiting(MetricInDerivedMetricExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="MetricInDerivedMetricExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitMetricInDerivedMetric(MetricInDerivedMetricExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="MetricInDerivedMetricExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnMetricInDerivedMetricVisited(MetricInDerivedMetricExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessFilterMissingStepsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessFilterMissingStepsVisiting(ProcessFilterMissingStepsExpression expression, out bool continueVisiting)
        {
            // This process filter kind chains to OnProcessFilterVisiting and then to
            // OnExpressionVisiting.
            OnProcessFilterVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ProcessFilterMissingStepsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessFilterMissingStepsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessFilterMissingStepsVisited(ProcessFilterMissingStepsExpression expression)
        {
            OnProcessFilterVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessFilterStepRepetitionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessFilterStepRepetitionVisiting(ProcessFilterStepRepetitionExpression expression, out bool continueVisiting)
        {
            OnProcessFilterVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ProcessFilterStepRepetitionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessFilterStepRepetitionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessFilterStepRepetitionVisited(ProcessFilterStepRepetitionExpression expression)
        {
            OnProcessFilterVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessFilterTransitionBetweenStepsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessFilterTransitionBetweenStepsVisiting(ProcessFilterTransitionBetweenStepsExpression expression, out bool continueVisiting)
        {
            OnProcessFilterVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ProcessFilterTransitionBetweenStepsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessFilterTransitionBetweenStepsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessFilterTransitionBetweenStepsVisited(ProcessFilterTransitionBetweenStepsExpression expression)
        {
            OnProcessFilterVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ProcessFilterPatternExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnProcessFilterPatternVisiting(ProcessFilterPatternExpression expression, out bool continueVisiting)
        {
            OnProcessFilterVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ProcessFilterPatternExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitProcessFilterPattern(ProcessFilterPatternExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ProcessFilterPatternExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnProcessFilterPatternVisited(ProcessFilterPatternExpression expression)
        {
            OnProcessFilterVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="SwimlaneGroupsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnSwimlaneGroupsVisiting(SwimlaneGroupsExpression expression, out bool continueVisiting)
        {
            OnProcessFilterVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="SwimlaneGroupsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitSwimlaneGroups(SwimlaneGroupsExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="SwimlaneGroupsExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnSwimlaneGroupsVisited(SwimlaneGroupsExpression expression)
        {
            OnProcessFilterVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="InstanceFilterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnInstanceFilterVisiting(InstanceFilterExpression expression, out bool continueVisiting)
        {
            OnProcessFilterVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="InstanceFilterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitInstanceFilter(InstanceFilterExpression expression)
        {
            VisitDefault(expression);
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="InstanceFilterExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnInstanceFilterVisited(InstanceFilterExpression expression)
        {
            OnProcessFilterVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="DatabaseFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnDatabaseFunctionVisiting(DatabaseFunctionExpression expression, out bool continueVisiting)
        {
            // This function kind chains to OnFunctionVisiting and then to OnExpressionVisiting.
            OnFunctionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="DatabaseFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitDatabaseFunction(DatabaseFunctionExpression expression)
        {
            // Unlike the leaves, function nodes walk their arguments by default. Each argument
            // dispatches back into this visitor, so its result lands on Stack in argument order.
            ObjectExpressionVisitors.VisitFunction(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="DatabaseFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnDatabaseFunctionVisited(DatabaseFunctionExpression expression)
        {
            OnFunctionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="SpecialAggregationFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnSpecialAggregationFunctionVisiting(SpecialAggregationFunctionExpression expression, out bool continueVisiting)
        {
            OnFunctionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="SpecialAggregationFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitSpecialAggregationFunction(SpecialAggregationFunctionExpression expression)
        {
            ObjectExpressionVisitors.VisitFunction(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="SpecialAggregationFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnSpecialAggregationFunctionVisited(SpecialAggregationFunctionExpression expression)
        {
            OnFunctionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="DateDiffBusinessFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnDateDiffBusinessFunctionVisiting(DateDiffBusinessFunctionExpression expression, out bool continueVisiting)
        {
            OnFunctionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="DateDiffBusinessFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitDateDiffBusinessFunction(DateDiffBusinessFunctionExpression expression)
        {
            ObjectExpressionVisitors.VisitFunction(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="DateDiffBusinessFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnDateDiffBusinessFunctionVisited(DateDiffBusinessFunctionExpression expression)
        {
            OnFunctionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="DateAddBusinessFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnDateAddBusinessFunctionVisiting(DateAddBusinessFunctionExpression expression, out bool continueVisiting)
        {
            OnFunctionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="DateAddBusinessFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitDateAddBusinessFunction(DateAddBusinessFunctionExpression expression)
        {
            ObjectExpressionVisitors.VisitFunction(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="DateAddBusinessFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnDateAddBusinessFunctionVisited(DateAddBusinessFunctionExpression expression)
        {
            OnFunctionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="IsBusinessDateFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnIsBusinessDateFunctionVisiting(IsBusinessDateFunctionExpression expression, out bool continueVisiting)
        {
            OnFunctionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="IsBusinessDateFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitIsBusinessDateFunction(IsBusinessDateFunctionExpression expression)
        {
            ObjectExpressionVisitors.VisitFunction(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="IsBusinessDateFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnIsBusinessDateFunctionVisited(IsBusinessDateFunctionExpression expression)
        {
            OnFunctionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="RFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnRFunctionVisiting(RFunctionExpression expression, out bool continueVisiting)
        {
            OnFunctionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="RFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitRFunction(RFunctionExpression expression)
        {
            ObjectExpressionVisitors.VisitFunction(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="RFunctionExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnRFunctionVisited(RFunctionExpression expression)
        {
            OnFunctionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="LikeExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnLikeVisiting(LikeExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="LikeExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitLike(LikeExpression expression)
        {
            // LikeExpression has its own child walk rather than the unary or binary walk, but each
            // child still dispatches back into this visitor.
            ObjectExpressionVisitors.VisitLike(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="LikeExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnLikeVisited(LikeExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="BetweenExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnBetweenVisiting(BetweenExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="BetweenExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitBetween(BetweenExpression expression)
        {
            // BetweenExpression walks its own children, and each child dispatches back into this
            // visitor.
            ObjectExpressionVisitors.VisitBetween(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="BetweenExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnBetweenVisited(BetweenExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="CaseExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnCaseVisiting(CaseExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="CaseExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitCase(CaseExpression expression)
        {
            // CaseExpression walks its branches through its own helper, and each part dispatches
            // back into this visitor.
            ObjectExpressionVisitors.VisitCase(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="CaseExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnCaseVisited(CaseExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="InExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnInVisiting(InExpression expression, out bool continueVisiting)
        {
            OnExpressionVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="InExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitIn(InExpression expression)
        {
            // InExpression walks its own children, and each child dispatches back into this
            // visitor.
            ObjectExpressionVisitors.VisitIn(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="InExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnInVisited(InExpression expression)
        {
            OnExpressionVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="NotExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnNotVisiting(NotExpression expression, out bool continueVisiting)
        {
            // Not chains to Unary and then to Expression.
            OnUnaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="NotExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitNot(NotExpression expression)
        {
            // The single operand is walked through the shared unary helper.
            ObjectExpressionVisitors.VisitUnary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="NotExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnNotVisited(NotExpression expression)
        {
            OnUnaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="IsNullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnIsNullVisiting(IsNullExpression expression, out bool continueVisiting)
        {
            OnUnaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="IsNullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitIsNull(IsNullExpression expression)
        {
            ObjectExpressionVisitors.VisitUnary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="IsNullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnIsNullVisited(IsNullExpression expression)
        {
            OnUnaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="IsNotNullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnIsNotNullVisiting(IsNotNullExpression expression, out bool continueVisiting)
        {
            OnUnaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="IsNotNullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitIsNotNull(IsNotNullExpression expression)
        {
            ObjectExpressionVisitors.VisitUnary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="IsNotNullExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnIsNotNullVisited(IsNotNullExpression expression)
        {
            OnUnaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="BitwiseNotExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnBitwiseNotVisiting(BitwiseNotExpression expression, out bool continueVisiting)
        {
            OnUnaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="BitwiseNotExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitBitwiseNot(BitwiseNotExpression expression)
        {
            ObjectExpressionVisitors.VisitUnary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="BitwiseNotExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnBitwiseNotVisited(BitwiseNotExpression expression)
        {
            OnUnaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="PlusExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnPlusVisiting(PlusExpression expression, out bool continueVisiting)
        {
            OnUnaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="PlusExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitPlus(PlusExpression expression)
        {
            ObjectExpressionVisitors.VisitUnary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="PlusExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnPlusVisited(PlusExpression expression)
        {
            OnUnaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="MinusExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnMinusVisiting(MinusExpression expression, out bool continueVisiting)
        {
            OnUnaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="MinusExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitMinus(MinusExpression expression)
        {
            ObjectExpressionVisitors.VisitUnary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="MinusExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnMinusVisited(MinusExpression expression)
        {
            OnUnaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="AndExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnAndVisiting(AndExpression expression, out bool continueVisiting)
        {
            // And chains to Binary and then to Expression.
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="AndExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitAnd(AndExpression expression)
        {
            // Both operands are walked through the shared binary helper. Each operand dispatches
            // back into this visitor.
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="AndExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnAndVisited(AndExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="OrExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnOrVisiting(OrExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="OrExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitOr(OrExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="OrExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnOrVisited(OrExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="EqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnEqualVisiting(EqualExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="EqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitEqual(EqualExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="EqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnEqualVisited(EqualExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="NotEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnNotEqualVisiting(NotEqualExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="NotEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitNotEqual(NotEqualExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="NotEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnNotEqualVisited(NotEqualExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="LessThanExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnLessThanVisiting(LessThanExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="LessThanExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitLessThan(LessThanExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="LessThanExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnLessThanVisited(LessThanExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="LessThanOrEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnLessThanOrEqualVisiting(LessThanOrEqualExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="LessThanOrEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitLessThanOrEqual(LessThanOrEqualExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="LessThanOrEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnLessThanOrEqualVisited(LessThanOrEqualExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="GreaterThanExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnGreaterThanVisiting(GreaterThanExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="GreaterThanExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitGreaterThan(GreaterThanExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="GreaterThanExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnGreaterThanVisited(GreaterThanExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="GreaterThanOrEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnGreaterThanOrEqualVisiting(GreaterThanOrEqualExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="GreaterThanOrEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitGreaterThanOrEqual(GreaterThanOrEqualExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="GreaterThanOrEqualExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnGreaterThanOrEqualVisited(GreaterThanOrEqualExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="AddExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnAddVisiting(AddExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="AddExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitAdd(AddExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="AddExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnAddVisited(AddExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="SubtractExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnSubtractVisiting(SubtractExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="SubtractExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitSubtract(SubtractExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="SubtractExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnSubtractVisited(SubtractExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="MultiplyExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnMultiplyVisiting(MultiplyExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="MultiplyExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitMultiply(MultiplyExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="MultiplyExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnMultiplyVisited(MultiplyExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="DivideExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnDivideVisiting(DivideExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="DivideExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitDivide(DivideExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="DivideExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnDivideVisited(DivideExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="ModuloExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnModuloVisiting(ModuloExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="ModuloExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitModulo(ModuloExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="ModuloExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnModuloVisited(ModuloExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="BitwiseAndExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnBitwiseAndVisiting(BitwiseAndExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="BitwiseAndExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitBitwiseAnd(BitwiseAndExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="BitwiseAndExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnBitwiseAndVisited(BitwiseAndExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="BitwiseOrExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnBitwiseOrVisiting(BitwiseOrExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="BitwiseOrExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitBitwiseOr(BitwiseOrExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="BitwiseOrExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnBitwiseOrVisited(BitwiseOrExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        ///     When implemented, it is called before visiting any instance of <see cref="BitwiseXorExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is possibly being visited.
        /// </param>
        /// <param name="continueVisiting">
        ///     When implemented, whether to proceed with visiting the object.
        /// </param>
        protected virtual void OnBitwiseXorVisiting(BitwiseXorExpression expression, out bool continueVisiting)
        {
            OnBinaryVisiting(expression, out continueVisiting);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="BitwiseXorExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitBitwiseXor(BitwiseXorExpression expression)
        {
            ObjectExpressionVisitors.VisitBinary(expression, x => x.AcceptVisitor<TResult>(this));
        }

        /// <summary>
        ///     When implemented, it is called after visiting any instance of <see cref="BitwiseXorExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that has just been visited.
        /// </param>
        protected virtual void OnBitwiseXorVisited(BitwiseXorExpression expression)
        {
            OnBinaryVisited(expression);
        }

        /// <summary>
        /// Every DoVisit method follows the same order: the Visiting hook, then the Visit method,
        /// then the Visited hook. When the hook sets continueVisiting to false, neither the Visit
        /// method nor the Visited hook runs, so the node adds nothing to the stack.
        /// </summary>
        internal void DoVisitNull(NullExpression expression)
        {
            OnNullVisiting(expression, out bool continueVisiting);

            // After a skip, the Visited hooks of the node and of its category are also not called.
            // Derived walkers that pair the Visiting and Visited hooks must allow for this.
            if (continueVisiting)
            {
                VisitNull(expression);
                // The Visited hook runs only after the children have been visited, so it sees the
                // results of the whole subtree already on the stack.
                OnNullVisited(expression);
            }
        }

        internal void DoVisitTrue(TrueExpression expression)
        {
            OnTrueVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitTrue(expression);
                OnTrueVisited(expression);
            }
        }

        internal void DoVisitFalse(FalseExpression expression)
        {
            OnFalseVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitFalse(expression);
                OnFalseVisited(expression);
            }
        }

        internal void DoVisitConstant(ConstantExpression expression)
        {
            OnConstantVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitConstant(expression);
                OnConstantVisited(expression);
            }
        }

        internal void DoVisitDirect(DirectExpression expression)
        {
            OnDirectVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitDirect(expression);
                OnDirectVisited(expression);
            }
        }

        internal void DoVisitDatabaseColumn(DatabaseColumnExpression expression)
        {
            OnDatabaseColumnVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitDatabaseColumn(expression);
                OnDatabaseColumnVisited(expression);
            }
        }

        internal void DoVisitExternalParameter(ExternalParameterExpression expression)
        {
            OnExternalParameterVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitExternalParameter(expression);
                OnExternalParameterVisited(expression);
            }
        }

        internal void DoVisitStoredConstant(StoredConstantExpression expression)
        {
            OnStoredConstantVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitStoredConstant(expression);
                OnStoredConstantVisited(expression);
            }
        }

        internal void DoVisitStoredParameter(StoredParameterExpression expression)
        {
            OnStoredParameterVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitStoredParameter(expression);
                OnStoredParameterVisited(expression);
            }
        }

        internal void DoVisitCustomCalendar(CustomCalendarExpression expression)
        {
            OnCustomCalendarVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitCustomCalendar(expression);
                OnCustomCalendarVisited(expression);
            }
        }

        internal void DoVisitRecordField(RecordFieldExpression expression)
        {
            OnRecordFieldVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitRecordField(expression);
                OnRecordFieldVisited(expression);
            }
        }

        internal void DoVisitMetricDimension(MetricDimensionExpression expression)
        {
            OnMetricDimensionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitMetricDimension(expression);
                OnMetricDimensionVisited(expression);
            }
        }

        internal void DoVisitProcessProperty(ProcessPropertyExpression expression)
        {
            OnProcessPropertyVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitProcessProperty(expression);
                OnProcessPropertyVisited(expression);
            }
        }

        internal void DoVisitProcessAttribute(ProcessAttributeExpression expression)
        {
            OnProcessAttributeVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitProcessAttribute(expression);
                OnProcessAttributeVisited(expression);
            }
        }

        internal void DoVisitNewVariable(NewVariableExpression expression)
        {
            OnNewVariableVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                // VisitNewVariable is not a VisitDefault fallback. It always needs exactly one
                // result from its definition.
                VisitNewVariable(expression);
                OnNewVariableVisited(expression);
            }
        }

        internal void DoVisitKnownVariable(KnownVariableExpression expression)
        {
            OnKnownVariableVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                // Skipping a known variable in its Visiting hook means nothing is pushed for it,
                // unlike the usual single result.
                VisitKnownVariable(expression);
                OnKnownVariableVisited(expression);
            }
        }

        internal void DoVisitMetricInDerivedMetric(MetricInDerivedMetricExpression expression)
        {
            OnMetricInDerivedMetricVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitMetricInDerivedMetric(expression);
                OnMetricInDerivedMetricVisited(expression);
            }
        }

        internal void DoVisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression)
        {
            OnProcessFilterMissingStepsVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitProcessFilterMissingSteps(expression);
                OnProcessFilterMissingStepsVisited(expression);
            }
        }

        internal void DoVisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression)
        {
            OnProcessFilterStepRepetitionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitProcessFilterStepRepetition(expression);
                OnProcessFilterStepRepetitionVisited(expression);
            }
        }

        internal void DoVisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression)
        {
            OnProcessFilterTransitionBetweenStepsVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitProcessFilterTransitionBetweenSteps(expression);
                OnProcessFilterTransitionBetweenStepsVisited(expression);
            }
        }

        internal void DoVisitProcessFilterPattern(ProcessFilterPatternExpression expression)
        {
            OnProcessFilterPatternVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitProcessFilterPattern(expression);
                OnProcessFilterPatternVisited(expression);
            }
        }

        internal void DoVisitSwimlaneGroups(SwimlaneGroupsExpression expression)
        {
            OnSwimlaneGroupsVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitSwimlaneGroups(expression);
                OnSwimlaneGroupsVisited(expression);
            }
        }

        internal void DoVisitInstanceFilter(InstanceFilterExpression expression)
        {
            OnInstanceFilterVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitInstanceFilter(expression);
                OnInstanceFilterVisited(expression);
            }
        }

        internal void DoVisitDatabaseFunction(DatabaseFunctionExpression expression)
        {
            OnDatabaseFunctionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                // The function's arguments are visited inside VisitDatabaseFunction, so when this
                // Visiting hook skips the node, its whole argument subtree is skipped too.
                VisitDatabaseFunction(expression);
                OnDatabaseFunctionVisited(expression);
            }
        }

        internal void DoVisitSpecialAggregationFunction(SpecialAggregationFunctionExpression expression)
        {
            OnSpecialAggregationFunctionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitSpecialAggregationFunction(expression);
                OnSpecialAggregationFunctionVisited(expression);
            }
        }

        internal void DoVisitDateDiffBusinessFunction(DateDiffBusinessFunctionExpression expression)
        {
            OnDateDiffBusinessFunctionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitDateDiffBusinessFunction(expression);
                OnDateDiffBusinessFunctionVisited(expression);
            }
        }

        internal void DoVisitDateAddBusinessFunction(DateAddBusinessFunctionExpression expression)
        {
            OnDateAddBusinessFunctionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitDateAddBusinessFunction(expression);
                OnDateAddBusinessFunctionVisited(expression);
            }
        }

        internal void DoVisitIsBusinessDateFunction(IsBusinessDateFunctionExpression expression)
        {
            OnIsBusinessDateFunctionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitIsBusinessDateFunction(expression);
                OnIsBusinessDateFunctionVisited(expression);
            }
        }

        internal void DoVisitRFunction(RFunctionExpression expression)
        {
            OnRFunctionVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitRFunction(expression);
                OnRFunctionVisited(expression);
            }
        }

        internal void DoVisitLike(LikeExpression expression)
        {
            OnLikeVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitLike(expression);
                OnLikeVisited(expression);
            }
        }

        internal void DoVisitBetween(BetweenExpression expression)
        {
            OnBetweenVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitBetween(expression);
                OnBetweenVisited(expression);
            }
        }

        internal void DoVisitCase(CaseExpression expression)
        {
            OnCaseVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitCase(expression);
                OnCaseVisited(expression);
            }
        }

        internal void DoVisitIn(InExpression expression)
        {
            OnInVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitIn(expression);
                OnInVisited(expression);
            }
        }

        internal void DoVisitNot(NotExpression expression)
        {
            OnNotVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                // The operand is visited inside VisitNot, so the Visited hook runs after the
                // operand's result has been pushed.
                VisitNot(expression);
                OnNotVisited(expression);
            }
        }

        internal void DoVisitIsNull(IsNullExpression expression)
        {
            OnIsNullVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitIsNull(expression);
                OnIsNullVisited(expression);
            }
        }

        internal void DoVisitIsNotNull(IsNotNullExpression expression)
        {
            OnIsNotNullVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitIsNotNull(expression);
                OnIsNotNullVisited(expression);
            }
        }

        internal void DoVisitBitwiseNot(BitwiseNotExpression expression)
        {
            OnBitwiseNotVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitBitwiseNot(expression);
                OnBitwiseNotVisited(expression);
            }
        }

        internal void DoVisitPlus(PlusExpression expression)
        {
            OnPlusVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitPlus(expression);
                OnPlusVisited(expression);
            }
        }

        internal void DoVisitMinus(MinusExpression expression)
        {
            OnMinusVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitMinus(expression);
                OnMinusVisited(expression);
            }
        }

        internal void DoVisitAnd(AndExpression expression)
        {
            OnAndVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                // Both operands are visited inside VisitAnd, before OnAndVisited runs.
                VisitAnd(expression);
                OnAndVisited(expression);
            }
        }

        internal void DoVisitOr(OrExpression expression)
        {
            OnOrVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitOr(expression);
                OnOrVisited(expression);
            }
        }

        internal void DoVisitEqual(EqualExpression expression)
        {
            OnEqualVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitEqual(expression);
                OnEqualVisited(expression);
            }
        }

        internal void DoVisitNotEqual(NotEqualExpression expression)
        {
            OnNotEqualVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitNotEqual(expression);
                OnNotEqualVisited(expression);
            }
        }

        internal void DoVisitLessThan(LessThanExpression expression)
        {
            OnLessThanVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitLessThan(expression);
                OnLessThanVisited(expression);
            }
        }

        internal void DoVisitLessThanOrEqual(LessThanOrEqualExpression expression)
        {
            OnLessThanOrEqualVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitLessThanOrEqual(expression);
                OnLessThanOrEqualVisited(expression);
            }
        }

        internal void DoVisitGreaterThan(GreaterThanExpression expression)
        {
            OnGreaterThanVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitGreaterThan(expression);
                OnGreaterThanVisited(expression);
            }
        }

        internal void DoVisitGreaterThanOrEqual(GreaterThanOrEqualExpression expression)
        {
            OnGreaterThanOrEqualVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitGreaterThanOrEqual(expression);
                OnGreaterThanOrEqualVisited(expression);
            }
        }

        internal void DoVisitAdd(AddExpression expression)
        {
            OnAddVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitAdd(expression);
                OnAddVisited(expression);
            }
        }

        internal void DoVisitSubtract(SubtractExpression expression)
        {
            OnSubtractVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitSubtract(expression);
                OnSubtractVisited(expression);
            }
        }

        internal void DoVisitMultiply(MultiplyExpression expression)
        {
            OnMultiplyVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitMultiply(expression);
                OnMultiplyVisited(expression);
            }
        }

        internal void DoVisitDivide(DivideExpression expression)
        {
            OnDivideVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitDivide(expression);
                OnDivideVisited(expression);
            }
        }

        internal void DoVisitModulo(ModuloExpression expression)
        {
            OnModuloVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitModulo(expression);
                OnModuloVisited(expression);
            }
        }

        internal void DoVisitBitwiseAnd(BitwiseAndExpression expression)
        {
            OnBitwiseAndVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitBitwiseAnd(expression);
                OnBitwiseAndVisited(expression);
            }
        }

        internal void DoVisitBitwiseOr(BitwiseOrExpression expression)
        {
            OnBitwiseOrVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitBitwiseOr(expression);
                OnBitwiseOrVisited(expression);
            }
        }

        internal void DoVisitBitwiseXor(BitwiseXorExpression expression)
        {
            OnBitwiseXorVisiting(expression, out bool continueVisiting);

            if (continueVisiting)
            {
                VisitBitwiseXor(expression);
                OnBitwiseXorVisited(expression);
            }
        }

        #endregion Contract

        #region Implementation

        /// <summary>
        ///     Represents the parameters used when instantiating an <see cref="ObjectExpressionVisitor{TResult}"/> via a derived
        ///     type.
        /// </summary>
        public class Parameters : VisitorParameters<TResult>
        {
        }

        /// <summary>
        /// This is the state type that holds the known variables for one visitor instance.
        /// </summary>
        protected class VisitorState : ObjectExpressionVisitorState<TResult>
        {
            /// <summary>
            /// A null parameters value is passed on to the base state as it stands.
            /// </summary>
            public VisitorState(Parameters parameters = null) : base(parameters)
            {
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ObjectExpressionVisitor{TResult}"/> class.
        /// </summary>
        /// <param name="parameters">
        ///     The parameters used to instantiate the visitor.
        /// </param>
        protected ObjectExpressionVisitor(Parameters parameters = null) : this(new VisitorState(parameters))
        {
        }

        /// <summary>
        ///     Gets the current <see cref="VisitorStack{TResult}"/>.
        /// </summary>
        protected VisitorStack<TResult> Stack { get; } = new VisitorStack<TResult>();

        protected ObjectExpressionVisitor(VisitorState state)
        {
            // Every constructor path goes through this check, so State is never null after
            // construction.
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // State is set once and never replaced, so known variables are shared by every Visit
            // call on this instance.
            State = state;
        }

        /// <summary>
        ///     Gets the current <see cref="VisitorState"/>.
        /// </summary>
        protected VisitorState State { get; }

        /// <summary>
        ///     Initiates visiting the object expression.
        /// </summary>
        /// <param name="expression">
        ///     The object expression to visit.
        /// </param>
        public void Visit(ObjectExpression expression)
        {
            // A null root is rejected here, before any hook runs.
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // This is double dispatch. The node calls back into the matching DoVisit method for
            // its concrete type, which runs the Visiting hook, the Visit method and the Visited
            // hook.
            expression.AcceptVisitor(this);
        }

        /// <summary>
        ///     Visits the specified object expression; the result is added to the result stack.
        /// </summary>
        /// <param name="expression">
        ///     The object expression to visit.
        /// </param>
        protected T Visit<T>(ObjectExpression expression) where T : TResult
        {
            // Visits the subtree through the stack so that the result it produces is returned as
            // T. The subtree is expected to leave a result that can be read as T.
            return Stack.Visit<ObjectExpression, T>(expression, x => Visit(x));
        }

        /// <summary>
        ///     Called when visiting any object expression without a dedicated method (i.e., not <see
        ///     cref="NewVariableExpression"/>, <see cref="KnownVariableExpression"/>).
        /// </summary>
        protected virtual void VisitDefault(ObjectExpression expression)
        {
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="NewVariableExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitNewVariable(NewVariableExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Opening a block keeps the definition's results apart from the results already on the
            // stack, so that only this subtree's output is collected by the EndBlock below.
            Stack.BeginBlock();

            // The BeginBlock before this call and the EndBlock after it must stay paired around
            // it. An exception thrown here leaves the block open.
            ObjectExpressionVisitors.VisitNewVariable(expression, x => x.AcceptVisitor<TResult>(this));

            // Exactly one result must come out of the variable's definition. Single() throws if
            // the subtree pushed nothing, for example because a Visiting hook set continueVisiting
            // to false, or if it pushed more than one result.
            var result = Stack.EndBlock().Single();

            // The result is recorded under the variable's name so that a later
            // KnownVariableExpression with the same name reuses it instead of walking the
            // definition again. State is per instance, so the recorded value lasts for this
            // visitor's lifetime.
            State.SetKnownVariable(expression.Name, result);

            // The result is pushed again after the block is closed, so the NewVariableExpression
            // contributes one result to its parent, just like any other node.
            Stack.Add(result);
        }

        /// <summary>
        ///     When implemented, it is called when visiting any instance of <see cref="KnownVariableExpression"/>.
        /// </summary>
        /// <param name="expression">
        ///     The object that is being visited.
        /// </param>
        protected virtual void VisitKnownVariable(KnownVariableExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // The stored result is looked up by name, with the expression passed along. Only what
            // an earlier NewVariableExpression recorded in this same State can be found.
            var result = State.GetKnownVariable(expression.Name, expression);

            // Pushing the looked-up result gives a variable reference the same stack effect as the
            // definition: one result for its parent.
            Stack.Add(result);
        }

        #endregion Implementation
    }
}
