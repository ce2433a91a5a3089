/*
 * Compiles, once per accessor, delegates that read a row model of type TModel from an IDataRecord,
 * read its row time or a named DateTime field, and read any field boxed by its metadata key. Each
 * delegate is built from expression trees, using the field list, row time and keys in
 * ModelMetadata. For a field whose key has a transformation in the OptimizationContext, reading
 * from a record applies the transformation's Get, and reading from the model applies its GetBack.
 * The public IObjectAccessor members null-check their input and then only call the stored
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common.TypeUtils;
using Ixbedor.Insight.Node.Services.Optimizations;
using FormatExpressionType = System.Func<System.Type, System.Linq.Expressions.Expression>;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Instances come only from Create, because the constructor is private; all per-model work
    /// happens at construction, so later calls pay no reflection cost.
    /// </summary>
    internal sealed class ObjectAccessor<TModel> : IObjectAccessor<TModel>
    {
        /// <summary>
        /// Throws ArgumentNullException for either null argument before any expression is built.
        /// </summary>
        private ObjectAccessor(ModelMetadata metadata, OptimizationContext optimizations)
        {
            if (metadata == null)
                throw new ArgumentNullException("metadata");
            if (optimizations == null)
                throw new ArgumentNullException("optimizations");

            // Kept so ReadRow can reject records with fewer columns than the model has fields.
            FieldCount = metadata.Fields.Count;
            HasRowTime = metadata.RowTime != null;

            // Builds the DateTime-reading expression shared by both row-time delegates; nullable
            // picks DateTime? for the keyed lookup and DateTime for the default row time.
            Func<ParameterExpression, FieldModelMetadata, bool, Expression> timeExpr = (model, field, nullable) =>
            {
                if (model == null)
                    throw new ArgumentNullException("model");
                Type type = nullable ? typeof(DateTime?) : typeof(DateTime);

                // A missing field still yields an expression typed like a real result, so the
                // delegate compiles and the InvalidOperationException is raised only when it is
                // called.
                if (field == null)
                    return Expression.Throw(Expression.New(InvalidOperationExceptionCtor, ModelDoesNotHasRowTime), type);

                // A field whose metadata kind is not DateTime likewise compiles to a throw rather
                // than failing construction.
                if (field.Metadata.Type.Kind != ETypeKind.DateTime)
                    return Expression.Throw(Expression.New(InvalidOperationExceptionCtor, ModelFieldTypeIsNotDateTime), type);

                Expression expression = GetTypedValueExpression(model, field, optimizations);
                // Converts only when the types differ, e.g. a DateTime property read into the
                // DateTime? result of the keyed lookup.
                return expression.Type != type ? Expression.Convert(expression, type) : expression;
            };
            // Compiled even when metadata.RowTime is null; calling it then throws the "does not
            // have a row time" error.
            GetDefaultRowTimeMethod = LambdaFunc<TModel, DateTime>(
                model => timeExpr(model, metadata.RowTime, false),
                ModelParameter
            );

            // Produces a switch over dimensionId whose cases return each DateTime field; an
            // unknown id hits the default throw.
            GetCustomRowTimeMethod = LambdaFunc<TModel, string, DateTime?>((model, dimensionId) =>
            {
                Func<FieldModelMetadata, Expression> time = field => timeExpr(model, field, true);
                // ArgumentOutOfRangeException gets the parameter name, the requested id as the
                // actual value, and the message.
                UnaryExpression timeNotFound = Expression.Throw(Expression.New(ArgumentOutOfRangeExceptionCtor, Expression.Constant(dimensionId.Name), dimensionId, ModelDoesNotHasTimeField), typeof(DateTime?));

                IEnumerable<SwitchCase> cases;
                IEnumerable<SwitchCase> localTimes;
                // The row time case matches null, the empty string, or its own key, so
                // GetRowTime(row, null) and GetRowTime(row, "") both return the row time as
                // DateTime?.
                if (metadata.RowTime == null)
                    localTimes = Enumerable.Empty<SwitchCase>();
                else
                    localTimes =
                    new[]
                    {
                        Expression.SwitchCase(time(metadata.RowTime),
                        NullString,
                        EmptyString,
                        Expression.Constant(metadata.RowTime.Metadata.Key))
                    };

                // Only DateTime fields get cases, and the row time field is left out here so its
                // key appears in a single case.
                cases = metadata.Fields
                    .Where(dimension => dimension.Metadata.Type.Kind == ETypeKind.DateTime &&
                                        (metadata.RowTime == null || dimension.Metadata != metadata.RowTime.Metadata))
                    .Select(dimension => new { dimension, target = Expression.Constant(dimension.Metadata.Key) })
                    .Select(b => new { b, time = time(b.dimension) })
                    .Select(b => Expression.SwitchCase(b.time, b.b.target));

                SwitchCase[] allTimes =
                    localTimes.Concat(cases).ToArray();

                // With no DateTime fields and no row time, the body is just the throw.
                return allTimes.Any() 
                    ? (Expression)Expression.Switch(dimensionId, timeNotFound, allTimes)
                    : timeNotFound;
            }, ModelParameter, DimensionIdParameter);

            // Every field gets a case keyed by its metadata key, returning its value boxed to
            // object after any GetBack transformation.
            Func<ParameterExpression, ParameterExpression, Expression> getDimensionExpr = (model, dimensionId) =>
            {
                UnaryExpression dimensionNotFound = Expression.Throw(Expression.New(ArgumentOutOfRangeExceptionCtor, Expression.Constant(dimensionId.Name), dimensionId, ModelDoesNotHasDimension), typeof(object));

                // Field order decides case order; keys are compared by string equality against
                // dimensionId.
                SwitchCase[] allDimensions =
                    metadata.Fields
                        .Select(dimension => new { dimension, target = Expression.Constant(dimension.Metadata.Key) })
                        .Select(b => new { b, value = GetTypedValueExpression(model, b.dimension, optimizations) })
                        .Select(b => new { b, boxed = Expression.Convert(b.value, typeof(object)) })
                        .Select(b => Expression.SwitchCase(b.boxed, b.b.b.target))
                        .ToArray();

                return allDimensions.Any()
                    ? (Expression)Expression.Switch(dimensionId, dimensionNotFound, allDimensions)
                    : dimensionNotFound;
            };
            GetDimensionMethod = LambdaFunc<TModel, string, object>(
                getDimensionExpr, ModelParameter, DimensionIdParameter);

            // Builds a block that reads every field from the record into a local, then passes the
            // locals to a TModel constructor.
            Func<ParameterExpression, Expression> readModelExpr = record =>
            {
                FieldModelMetadataCollection dimensions = metadata.Fields;
                // TModel must expose a public constructor whose parameter types match the property
                // types in metadata field order; otherwise GetConstructor returns null and
                // building the New expression fails.
                Type[] types =
                    metadata.Fields
                        .Select(item => item.PropertyInfo.PropertyType)
                        .ToArray();

                // One local per field, in the same order as types, so the locals line up with the
                // constructor's parameters.
                ParameterExpression[] variables =
                    Array.ConvertAll(
                        types,
                        item => Expression.Parameter(item)
                    );

                // Reads the column at field.Index with the TypedReader method chosen by the
                // field's kind and nullability; a kind/nullability pair missing from
                // ReadValueMethodNames throws KeyNotFoundException while building.
                Func<FieldModelMetadata, Expression> read = field =>
                {
                    MetadataType type = field.Metadata.Type;
                    string key = field.Metadata.Key;
                    // With a transformation, the raw column value goes through
                    // GetTransformation<raw type, property type>(key).Get, so the local gets the
                    // property's type.
                    if (optimizations.HasTransformation(key))
                    {
                        ConstantExpression optimizationContextExpr = Expression.Constant(optimizations);
                        MethodCallExpression callExpr = 
                            Expression.Call(
                                ReadValueMethodNames[Tuple.Create(type.Kind, type.IsNullable)],
                                record, Expression.Constant(field.Index)
                            );
                        Expression callTransformationExpr = 
                            Expression.Call(optimizationContextExpr, 
                            OptimizationContextGetTransformationMethodName, new[] { callExpr.Type, field.PropertyInfo.PropertyType }, 
                            Expression.Constant(key)
                        );
                        // The transformation is looked up by key on each call of the compiled
                        // reader, since only the context is embedded as a constant.
                        return Expression.Call(callTransformationExpr, ValueTransformationGetMethodName, null, callExpr);
                    }
                    return Expression.Call(
                        ReadValueMethodNames[Tuple.Create(type.Kind, type.IsNullable)], 
                        record, Expression.Constant(field.Index)
                        );
                };

                // Pairs fields with locals by position; Zip stops at the shorter sequence, and
                // both come from the same field list.
                var inits = from i in dimensions.Zip(variables, (property, variable) => new { property, variable })
                            select new { i, call = read(i.property) } into b
                            select Expression.Assign(b.i.variable, b.call);

                ParameterExpression variable = Expression.Parameter(typeof(TModel));
                // The block's last expression is the new model, which becomes the delegate's
                // return value.
                var body = new List<Expression>(inits)
                 {
                     Expression.Assign(variable, Expression.New(typeof(TModel).GetConstructor(types), variables)),
                     variable
                 };

                // The result local is declared with the field locals so the block scopes all of
                // them.
                return Expression.Block(typeof(TModel), variables.Concat(Sequence.Single(variable)), body);
            };
            ReadRowMethod = LambdaFunc<IDataRecord, TModel>(readModelExpr, RecordParameter);

        }

        /// <summary>
        /// Case values used so a null or empty dimensionId selects the row time.
        /// </summary>
        private static readonly ConstantExpression NullString = Expression.Constant(null, typeof(String));
        private static readonly ConstantExpression EmptyString = Expression.Constant(String.Empty, typeof(String));

        /// <summary>
        /// Shared parameter objects; the LambdaFunc helpers pass the same instance to the body
        /// builder and to the lambda so references bind.
        /// </summary>
        private static readonly ParameterExpression ModelParameter = Expression.Parameter(typeof(TModel), "model");
        private static readonly ParameterExpression RecordParameter = Expression.Parameter(typeof(IDataRecord), "record");
        private static readonly ParameterExpression DimensionIdParameter = Expression.Parameter(typeof(string), "dimensionId");

        /// <summary>
        /// Messages are formatted once per closed TModel type and embedded as constants in the
        /// throw expressions.
        /// </summary>
        private static readonly ConstantExpression ModelDoesNotHasRowTime = Expression.Constant(string.Format("Model \"{0}\" does not have a row time.", typeof(TModel)));
        private static readonly ConstantExpression ModelDoesNotHasTimeField = Expression.Constant(string.Format("Model \"{0}\" does not have a specified time field.", typeof(TModel)));
        private static readonly ConstantExpression ModelFieldTypeIsNotDateTime = Expression.Constant(string.Format("Model \"{0}\" field is not DateTime.", typeof(TModel)));
        private static readonly ConstructorInfo InvalidOperationExceptionCtor = typeof(InvalidOperationException).GetConstructor(new[] { typeof(string) });

        private static readonly ConstantExpression ModelDoesNotHasDimension = Expression.Constant(string.Format("Model \"{0}\" does not have a specified dimension.", typeof(TModel)));
        /// <summary>
        /// Resolves the (paramName, actualValue, message) overload used by both not-found throws.
        /// </summary>
        private static readonly ConstructorInfo ArgumentOutOfRangeExceptionCtor = typeof(ArgumentOutOfRangeException).GetConstructor(new[] { typeof(string), typeof(object), typeof(string) });

        /// <summary>
        /// Number of metadata fields, captured in the constructor.
        /// </summary>
        private int FieldCount { get; set; }

        private Func<TModel, DateTime> GetDefaultRowTimeMethod { get; set; }

        private Func<TModel, string, DateTime?> GetCustomRowTimeMethod { get; set; }

        private Func<TModel, string, object> GetDimensionMethod { get; set; }

        private Func<TModel, string, object> GetTransformedDimensionMethod { get; set; }

        private Func<IDataRecord, TModel> ReadRowMethod { get; set; }

        /// <summary>
        /// Factory for the private constructor; construction compiles all delegates, so it can be
        /// costly.
        /// </summary>
        public static IObjectAccessor<TModel> Create(ModelMetadata metadata, OptimizationContext optimizations)
        {
            return new ObjectAccessor<TModel>(metadata, optimizations);
        }

        #region [Methods] Reflection

        private const string ValueTransformationGetMethodName = "Get";
        private const string ValueTransformationGetBackMethodName = "GetBack";
        private const string OptimizationContextGetTransformationMethodName = "GetTransformation";

        private static readonly MethodInfo GetBackTransformationMethod = 
            typeof(IValueTransformation).GetMethod(ValueTransformationGetBackMethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                                                   null, new[] { typeof(object) }, null);

        /// <summary>
        /// Returns the name of the method a delegate targets.
        /// </summary>
        private static string MethodNameCore(Delegate method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            return method.Method.Name;
        }

        /// <summary>
        /// Casting a method group to Func&lt;IDataRecord, int, T&gt; picks one overload and checks
        /// its signature at compile time; the MethodInfo is then taken from the delegate.
        /// </summary>
        private static MethodInfo MethodInfo<T>(Func<IDataRecord, int, T> method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            return method.Method;
        }

        private static string MethodName<T>(Func<IEnumerable<T>, T> method)
        {
            return MethodNameCore(method);
        }
        #endregion

        private static Func<TResult> LambdaFunc<TResult>(Expression body)
        {
            return Expression.Lambda<Func<TResult>>(body).Compile();
        }

        /// <summary>
        /// Calls the body builder with the given parameter, then wraps and compiles the result with
        /// that same parameter.
        /// </summary>
        private static Func<T, TResult> LambdaFunc<T, TResult>(Func<ParameterExpression, Expression> body, ParameterExpression parameter)
        {
            return Expression.Lambda<Func<T, TResult>>(body(parameter), parameter).Compile();
        }

        private static Func<T1, T2, TResult> LambdaFunc<T1, T2, TResult>(Func<ParameterExpression, ParameterExpression, Expression> body, ParameterExpression parameter1, ParameterExpression parameter2)
        {
            return Expression.Lambda<Func<T1, T2, TResult>>(body(parameter1, parameter2), parameter1, parameter2).Compile();
        }

        private static Action<T> LambdaAction<T>(Func<ParameterExpression, Expression> body, ParameterExpression parameter)
        {
            return Expression.Lambda<Action<T>>(body(parameter), parameter).Compile();
        }

        private static Action<T1, T2> LambdaAction<T1, T2>(Func<ParameterExpression, ParameterExpression, Expression> body, ParameterExpression parameter1, ParameterExpression parameter2)
        {
            return Expression.Lambda<Action<T1, T2>>(body(parameter1, parameter2), parameter1, parameter2).Compile();
        }

        /// <summary>
        /// Maps each (kind, nullable) pair to its TypedReader method; capacity is twice the number
        /// of ETypeKind names, one entry per nullability.
        /// </summary>
        private static readonly IReadOnlyDictionary<Tuple<ETypeKind, bool>, MethodInfo> ReadValueMethodNames =
            new Dictionary<Tuple<ETypeKind, bool>, MethodInfo>(Enum.GetNames(typeof(ETypeKind)).Length * 2)
            {
                { Tuple.Create(ETypeKind.Bool, false), MethodInfo((Func<IDataRecord, int, bool>) TypedReader.GetTypedSafeBool) },
                { Tuple.Create(ETypeKind.Bool, true), MethodInfo((Func<IDataRecord, int, bool?>) TypedReader.GetTypedNullableBool) },
                { Tuple.Create(ETypeKind.Int, false), MethodInfo((Func<IDataRecord, int, int>) TypedReader.GetTypedSafeInt) },
                { Tuple.Create(ETypeKind.Int, true), MethodInfo((Func<IDataRecord, int, int?>) TypedReader.GetTypedNullableInt) },
                { Tuple.Create(ETypeKind.Float, false), MethodInfo((Func<IDataRecord, int, double>) TypedReader.GetTypedSafeFloat) },
                { Tuple.Create(ETypeKind.Float, true), MethodInfo((Func<IDataRecord, int, double?>) TypedReader.GetTypedNullableFloat) },
                { Tuple.Create(ETypeKind.String, false), MethodInfo((Func<IDataRecord, int, String>) TypedReader.GetTypedSafeString) },
                { Tuple.Create(ETypeKind.String, true), MethodInfo((Func<IDataRecord, int, String>) TypedReader.GetTypedNullableString) },
                { Tuple.Create(ETypeKind.DateTime, false), MethodInfo((Func<IDataRecord, int, DateTime>) TypedReader.GetTypedSafeDateTime) },
                { Tuple.Create(ETypeKind.DateTime, true), MethodInfo((Func<IDataRecord, int, DateTime?>) TypedReader.GetTypedNullableDateTime) },
                { Tuple.Create(ETypeKind.Guid, false), MethodInfo((Func<IDataRecord, int, Guid>) TypedReader.GetTypedSafeGuid) },
                { Tuple.Create(ETypeKind.Guid, true), MethodInfo((Func<IDataRecord, int, Guid?>) TypedReader.GetTypedNullableGuid) },
                { Tuple.Create(ETypeKind.Text, false), MethodInfo((Func<IDataRecord, int, String>) TypedReader.GetTypedSafeText) },
                { Tuple.Create(ETypeKind.Text, true), MethodInfo((Func<IDataRecord, int, String>) TypedReader.GetTypedNullableText) },
                { Tuple.Create(ETypeKind.Binary, false), MethodInfo((Func<IDataRecord, int, byte[]>) TypedReader.GetTypedSafeBinary) },
                { Tuple.Create(ETypeKind.Binary, true), MethodInfo((Func<IDataRecord, int, byte[]>) TypedReader.GetTypedNullableBinary) }
            };


        #region [IObjectAccessor]

        /// <summary>
        /// Set in the constructor from whether metadata.RowTime is non-null.
        /// </summary>
        public bool HasRowTime { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException from the compiled delegate when the model has no row
        /// time or its row time field is not DateTime.
        /// </summary>
        public DateTime GetRowTime(TModel row)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            return GetDefaultRowTimeMethod(row);
        }
        /// <summary>
        /// Null or empty dimensionId returns the row time when one exists; an unknown key throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime? GetRowTime(TModel row, string dimensionId)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            return GetCustomRowTimeMethod(row, dimensionId);
        }

        /// <summary>
        /// Returns the boxed field value for dimensionId, or throws ArgumentOutOfRangeException for
        /// an unknown key.
        /// </summary>
        public object GetDimension(TModel row, string dimensionId)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            return GetDimensionMethod(row, dimensionId);
        }

        public TModel ReadRow(IDataRecord record)
        {
            if (record == null)
                throw new ArgumentNullException("record");
            // E.g. a model with five fields rejects a record with four columns before any column
            // is read.
            if (record.FieldCount < FieldCount)
                throw new ArgumentException("record.FieldCount < FieldCount", "record");

            return ReadRowMethod(record);
        }

        /// <summary>
        /// Compiles a standalone typed getter for one field, applying GetBack when the context has
        /// a transformation for its key.
        /// </summary>
        public static Func<TModel, T> GetSelector<T>(FieldModelMetadata dimension, OptimizationContext optimizations)
        {
            if (dimension == null)
                throw new ArgumentNullException("dimension");

            Type runtimeDimensionType = dimension.Metadata.Type.GetRuntimeType();
            // Requires an exact type match: an Int field asked for as long throws here, before
            // compiling.
            if (runtimeDimensionType != typeof(T))
                throw new InvalidCastException(
                    $"Could not cast dimension \"{dimension.Metadata.Key}\" with type \"{runtimeDimensionType}\" to requested type \"{typeof(T)}\"");

            ParameterExpression parameter = Expression.Parameter(typeof(TModel));
            Expression body = GetTypedValueExpression(parameter, dimension, optimizations);
            return Expression.Lambda<Func<TModel, T>>(body, parameter).Compile();
        }

        /// <summary>
        /// Returns the model's property value, or GetBack of it when a transformation exists; a
        /// null context means no transformation.
        /// </summary>
        private static Expression GetTypedValueExpression(Expression model, FieldModelMetadata field, OptimizationContext optimizations)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (field == null) throw new ArgumentNullException("field");

            MemberExpression memberAccess = 
                Expression.Property(model, field.PropertyInfo);
            // Unlike ReadRow, this looks up the transformation once, while building, and embeds
            // the instance as a constant.
            IValueTransformation transformation = optimizations != null ? optimizations.GetTransformation(field.Metadata.Key) : null;
            if (transformation != null)
            {
                Type transformationRuntimeType = field.Metadata.Type.GetRuntimeType();
                Type originalType = field.PropertyInfo.PropertyType;
                // Closes IValueTransformation over (metadata runtime type, property type) so
                // GetBack resolves on the typed interface with the property value as argument.
                Type transformationConcreteType = typeof(IValueTransformation<,>).MakeGenericType(transformationRuntimeType, originalType);
                return Expression.Call(Expression.Convert(Expression.Constant(transformation), transformationConcreteType), 
                    ValueTransformationGetBackMethodName, null, memberAccess);
            }
            // Without a transformation, the result has the property's own type.
            return memberAccess;
        }

        #endregion
    }
}
