/*
 * Computes the value of an ObjectExpression tree in memory and returns it as an Optional<object>,
 * where the empty InvalidExpressionValue means "cannot be computed here". GetConstantValue builds
 * a fresh calculator per call and starts the visit with InvalidExpressionValue as context. Leaf
 * visitors read literals, project constants, parameters and known variables from State. The unary
 * and binary hooks evaluate their operands themselves, then apply C# operators through dynamic
 * dispatch. Comparisons first convert both operands to a common type kind, and strings use a
 * comparer derived from State.FormatProvider.
 */
#region Using Directives

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;

#endregion

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Evaluates the result of an <see cref="ObjectExpression"/> by converting it in-memory.
    /// </summary>
    internal sealed class ObjectExpressionCalculator : ObjectExpressionContextualVisitor<Optional<object>>
    {
        #region Constructors

        private ObjectExpressionCalculator( Parameters parameters = null )
        : base( parameters )
        {
            // Takes the culture from the format provider directly, or else asks the provider for
            // one; with no provider, cultureInfo stays null and ordering falls back to ordinal.
            var cultureInfo = this.State.FormatProvider as CultureInfo ?? (CultureInfo) this.State.FormatProvider?.GetFormat( typeof( CultureInfo ) );
            // Passing false makes the culture comparer case-sensitive, so ordering comparisons
            // between strings respect case.
            this.StringComparer = cultureInfo != null ? StringComparer.Create( cultureInfo, false ) : StringComparer.Ordinal;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each call gets its own instance, so the comparer and State come only from the given
        /// parameters; a null expression throws before any state is built.
        /// </summary>
        public static Optional<object> GetConstantValue( ObjectExpression expression, Parameters parameters = null )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            var instance = new ObjectExpressionCalculator( parameters );
            return instance.Visit( expression, InvalidExpressionValue );
        }

        #endregion

        #region Properties

        /// <summary>
        /// An empty Optional marks a result as unknown. VisitNull instead returns Value(null), so a
        /// known SQL null is kept apart from "not computable".
        /// </summary>
        public static Optional<object> InvalidExpressionValue
        {
            get;
        } = Optional<object>.Empty;

        private StringComparer StringComparer
        {
            get;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wraps every computed result, including null, so callers can tell it from
        /// InvalidExpressionValue.
        /// </summary>
        private static Optional<object> Value( object value ) => new Optional<object>( value );

        /// <summary>
        /// Casts a dynamic operator result back to the declared expression type. For example, byte
        /// 3 under unary plus yields int 3, which becomes a byte again when the type says so.
        /// Convert.ChangeType throws on values it cannot convert.
        /// </summary>
        private object ChangeType( object value, MetadataType type )
        {
            if ( type == null )
                return value;

            return Convert.ChangeType( value, type.GetRuntimeType(), this.State.FormatProvider );
        }

        #endregion

        #region ObjectExpressionVisitor Members

        /// <summary>
        /// Any expression kind without an override here is treated as not computable in memory.
        /// </summary>
        protected override Optional<object> VisitDefault( ObjectExpression expression, Optional<object> context ) => InvalidExpressionValue;

        protected override Optional<object> VisitNull( NullExpression expression, Optional<object> context ) => Value( null );

        protected override Optional<object> VisitTrue( TrueExpression expression, Optional<object> context ) => Value( true );

        protected override Optional<object> VisitFalse( FalseExpression expression, Optional<object> context ) => Value( false );

        /// <summary>
        /// The null-conditional turns a missing expression into a known null rather than an
        /// exception.
        /// </summary>
        protected override Optional<object> VisitConstant( ConstantExpression expression, Optional<object> context ) => Value( expression?.Value );

        protected override Optional<object> VisitDirect( DirectExpression expression, Optional<object> context )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            if ( context == null )
                throw new ArgumentNullException( nameof( context ) );

            // Stays null when there is no project, which forces the DefaultValue path below.
            var sourceDatabaseType = this.State.Project?.SourceId.DeployDatabaseType;

            // get raw value from the dictionary depending on the source database type
            if ( !sourceDatabaseType.HasValue || !expression.Values.TryGetValue( sourceDatabaseType.Value, out var value ) )
                value = expression.DefaultValue;

            // Converts without passing the format provider, unlike the constant and comparison
            // paths.
            var result = expression.Type == null ? value : ValueConverter.ConvertValue( value, expression.Type.Kind );

            return Value( result );
        }

        /// <summary>
        /// Returns unknown without a project, because constants can only be resolved through it.
        /// </summary>
        protected override Optional<object> VisitStoredConstant( StoredConstantExpression expression, Optional<object> context )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            if ( context == null )
                throw new ArgumentNullException( nameof( context ) );

            if ( this.State.Project == null )
                return InvalidExpressionValue;

            // Resolves the constant by both id and name. A declared expression type whose kind
            // differs from the stored constant's kind is a hard error, not an unknown result.
            var constant = this.State.Project.GetConstant( expression.Id, expression.Name );
            if ( expression.Type != null && constant.Type != expression.Type.Kind )
                throw new InvalidOperationException( $"Type conflict: Constant document has type-kind {constant.Type} and expression has type {expression.Type}." );

            // Localizes the constant for the current state first, then converts it to the
            // constant's own kind using the format provider.
            return Value( ValueConverter.ConvertValue( this.State.Localize( constant ), constant.Type, this.State.FormatProvider ) );
        }

        protected override Optional<object> VisitStoredParameter( StoredParameterExpression expression, Optional<object> context )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            // Returns the parameter value as State supplies it, with no type conversion.
            return this.State.Project == null ? InvalidExpressionValue : Value( this.State.GetParameterValue( expression.Id, expression.Name ) );
        }

        protected override Optional<object> VisitKnownVariable( KnownVariableExpression expression, Optional<object> context )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            // Only names present in State.KnownVariables are passed to the base visitor; any other
            // name makes the result unknown rather than throwing.
            return this.State.KnownVariables.ContainsKey( expression.Name ) ? base.VisitKnownVariable( expression, context ) : InvalidExpressionValue;
        }

        protected override Optional<object> VisitDatabaseFunction( DatabaseFunctionExpression expression, Optional<object> context )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            if ( context == null )
                throw new ArgumentNullException( nameof( context ) );

            var functionName = expression.Name;

            // не знаем как преобразовывать такие функции in memory, возвращаем
            if ( !InMemoryFunctions.SupportedFunctions.Contains( functionName ) )
                return InvalidExpressionValue;

            // преобразуем аргументы функции в LINQ Expression. Возвращаем InvalidExpressionValue, если же какой-то аргумент не вычислился
            var arguments = new Expression[expression.Arguments.Count];
            for ( var i = 0; i < expression.Arguments.Count; ++i )
            {
                // Each argument must reduce to a value. A single unknown argument aborts the whole
                // call before any expression is built or compiled.
                var argumentValue = expression.Arguments[i].GetConstantValue();

                if ( argumentValue.HasValue )
                    arguments[i] = Expression.Constant( argumentValue.Value );
                else
                    return InvalidExpressionValue;
            }

            // создаем lambda expression метод. Вызываем нашу функцию где требуется преобразовать выражение в функцию.
            var calculateExpression = InMemoryFunctions.CreateFunction( functionName, arguments );
            // The body is wrapped in Convert to object because Expression.Lambda<Func<object>>
            // rejects a value-typed body. The conversion boxes results such as int or DateTime.
            var lambda = Expression.Lambda<Func<object>>( Expression.Convert( calculateExpression, typeof( object ) ) );

            // компилируем и вычисляем метод. 
            var value = lambda.Compile().Invoke();

            // The lambda is built and compiled on every evaluation of this node, and any exception
            // thrown by the function propagates to the caller.
            return Value( value );
        }

        /// <summary>
        /// LIKE, BETWEEN, CASE and IN are never computed here, so expressions containing them yield
        /// unknown.
        /// </summary>
        protected override Optional<object> VisitLike( LikeExpression expression, Optional<object> context )
        {
            return InvalidExpressionValue;
        }

        protected override Optional<object> VisitBetween( BetweenExpression expression, Optional<object> context )
        {
            return InvalidExpressionValue;
        }

        protected override Optional<object> VisitCase( CaseExpression expression, Optional<object> context )
        {
            return InvalidExpressionValue;
        }

        protected override Optional<object> VisitIn( InExpression expression, Optional<object> context )
        {
            return InvalidExpressionValue;
        }

        protected override Optional<object> OnUnaryVisiting( UnaryExpression expression, Optional<object> context, out bool continueVisiting )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            // The operand is visited directly below, so the hook reports that no further visiting
            // is wanted.
            continueVisiting = false;

            // process the operand
            var operand = this.Visit( expression.Expression, context );
            // An unknown operand makes every unary result unknown, including IS NULL.
            if ( !operand.HasValue )
                return InvalidExpressionValue;

            object result;
            switch ( expression.Kind )
            {
                case ObjectExpressionKind.Not:
                    // Convert.ToBoolean accepts "True"/"False" strings and numbers, where any
                    // nonzero value is true. A null operand converts to false, so NOT null
                    // evaluates to true.
                    result = !Convert.ToBoolean( operand.Value, this.State.FormatProvider );
                    break;

                case ObjectExpressionKind.IsNull:
                    result = operand.Value == null;
                    break;

                case ObjectExpressionKind.IsNotNull:
                    result = operand.Value != null;
                    break;

                case ObjectExpressionKind.BitwiseNot:
                    // The operator is bound at runtime to the boxed operand's real type, so ~5
                    // gives -6. A null or non-integral operand makes the runtime binder throw.
                    result = this.ChangeType( ~(dynamic) operand.Value, expression.Type );
                    break;

                case ObjectExpressionKind.Plus:
                    result = this.ChangeType( +(dynamic) operand.Value, expression.Type );
                    break;

                case ObjectExpressionKind.Minus:
                    result = this.ChangeType( -(dynamic) operand.Value, expression.Type );
                    break;

                // Only the six kinds above are unary here, and anything else is reported as an
                // unexpected kind.
                default:
                    throw ObjectExpression.UnexpectedKind( expression );
            }

            // return calculated value
            return Value( result );
        }

        protected override Optional<object> OnBinaryVisiting( BinaryExpression expression, Optional<object> context, out bool continueVisiting )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            // Both operands are always visited before And/Or is checked. The short-circuit
            // therefore only decides the result and does not skip evaluating the right side.
            continueVisiting = false;

            // process the left operand
            var left = this.Visit( expression.Left, context );

            // process the right operand
            var right = this.Visit( expression.Right, context );

            // With both sides unknown, nothing can be decided, not even for And/Or.
            if ( !left.HasValue && !right.HasValue )
                return InvalidExpressionValue;

            // And/Or runs before the one-unknown check, so false AND unknown gives false and true
            // OR unknown gives true.
            if ( this.VisitBinaryAndOr( expression.Kind, left, right, out var finalValue ) )
                return finalValue;

            // if at least one operand is unknown, then return unknown
            if ( !left.HasValue || !right.HasValue )
                return InvalidExpressionValue;

            // Comparison is tried first, then arithmetic. A kind that neither helper accepts
            // throws below.
            if ( this.VisitBinaryEqualityAndComparison( expression, left, right, out finalValue ) || this.VisitBinaryArithmetic( expression, left, right, out finalValue ) )
                return finalValue;

            throw ObjectExpression.UnexpectedKind( expression );
        }

        /// <summary>
        /// Decides And/Or only from a known left operand. With the left side unknown it returns
        /// false, so unknown AND false still becomes unknown in the caller.
        /// </summary>
        private bool VisitBinaryAndOr( ObjectExpressionKind kind, Optional<object> left, Optional<object> right, out Optional<object> value )
        {
            if ( kind == ObjectExpressionKind.And || kind == ObjectExpressionKind.Or )
            {
                if ( left.HasValue )
                {
                    var leftBool = Convert.ToBoolean( left.Value, this.State.FormatProvider );

                    switch ( kind )
                    {
                        // если левый операнд false, то нет необходимости вычислять правый операнд
                        case ObjectExpressionKind.And when !leftBool:
                            value = Value( false );
                            return true;

                        // если левый операнд true, то нет необходимости вычислять правый операнд
                        case ObjectExpressionKind.Or when leftBool:
                            value = Value( true );
                            return true;
                    }

                    // Once the left operand does not decide the result, the result is the right
                    // operand's truth value. For example, true AND "False" gives false.
                    if ( right.HasValue )
                    {
                        var rightBool = Convert.ToBoolean( right.Value, this.State.FormatProvider );
                        value = Value( rightBool );
                        return true;
                    }
                }
            }

            // Reached for non-logical kinds and undecided And/Or cases, so the caller can continue
            // with other handlers.
            value = InvalidExpressionValue;
            return false;
        }

        private bool VisitBinaryEqualityAndComparison( BinaryExpression expression, Optional<object> left, Optional<object> right, out Optional<object> value )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            switch ( expression.Kind )
            {
                default:
                    value = InvalidExpressionValue;
                    return false;

                case ObjectExpressionKind.Equal:
                case ObjectExpressionKind.NotEqual:
                case ObjectExpressionKind.LessThan:
                case ObjectExpressionKind.LessThanOrEqual:
                case ObjectExpressionKind.GreaterThan:
                case ObjectExpressionKind.GreaterThanOrEqual:
                    break;
            }

            var leftType = expression.Left.Type;
            var rightType = expression.Right.Type;

            // Without a declared type, the common type is derived from the operand types. It is
            // rejected only when the operand kinds differ and the derived kind matches neither of
            // them.
            var resultType = expression.Type ?? MetadataType.ResultOf( leftType, rightType );
            if ( expression.Type == null && leftType.Kind != rightType.Kind && resultType.Kind != leftType.Kind && resultType.Kind != rightType.Kind )
                throw new InvalidOperationException( $"Incompatible types of operands: {leftType} and {rightType}." );

            // Both values are converted to one kind because Object.Equals on boxed values is
            // type-sensitive. Boxed int 1 and long 1 are unequal until both are converted.
            var leftValue = ValueConverter.ConvertValue( left.Value, resultType.Kind, this.State.FormatProvider );
            var rightValue = ValueConverter.ConvertValue( right.Value, resultType.Kind, this.State.FormatProvider );

            // The choice depends only on the left operand's type. Comparer<object>.Default needs
            // the values to implement IComparable and throws otherwise.
            var comparer = leftType.IsStringOrText() ? this.StringComparer : Comparer<object>.Default as IComparer;

            object result;
            switch ( expression.Kind )
            {
                case ObjectExpressionKind.Equal:
                    // Case-insensitive equality compares the string forms of the unconverted
                    // values ordinally. NotEqual has no case-insensitive branch.
                    if ( ( (EqualExpression) expression ).IgnoreCase )
                        result = String.Equals( ValueConverter.ToString( left.Value, this.State.FormatProvider ), ValueConverter.ToString( right.Value, this.State.FormatProvider ), StringComparison.OrdinalIgnoreCase );
                    else
                        result = Object.Equals( leftValue, rightValue );

                    break;

                case ObjectExpressionKind.NotEqual:
                    result = !Object.Equals( leftValue, rightValue );
                    break;

                case ObjectExpressionKind.LessThan:
                    result = comparer.Compare( leftValue, rightValue ) < 0;
                    break;

                case ObjectExpressionKind.LessThanOrEqual:
                    result = comparer.Compare( leftValue, rightValue ) <= 0;
                    break;

                case ObjectExpressionKind.GreaterThan:
                    result = comparer.Compare( leftValue, rightValue ) > 0;
                    break;

                case ObjectExpressionKind.GreaterThanOrEqual:
                    result = comparer.Compare( leftValue, rightValue ) >= 0;
                    break;

                default:
                    throw ObjectExpression.UnexpectedKind( expression );
            }

            value = Value( result );
            return true;
        }

        /// <summary>
        /// Unlike comparisons, the operands are not converted to a common kind first; the runtime
        /// binder applies C# promotion. For example, int 2 + long 3 gives long 5, and a string on
        /// either side of Add concatenates.
        /// </summary>
        private bool VisitBinaryArithmetic( BinaryExpression expression, Optional<object> left, Optional<object> right, out Optional<object> value )
        {
            if ( expression == null )
                throw new ArgumentNullException( nameof( expression ) );

            object result;
            switch ( expression.Kind )
            {
                case ObjectExpressionKind.Add:
                    result = this.ChangeType( (dynamic) left.Value + (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.Subtract:
                    result = this.ChangeType( (dynamic) left.Value - (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.Multiply:
                    result = this.ChangeType( (dynamic) left.Value * (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.Divide:
                    // Integer operands divide with truncation, so 7 / 2 gives 3. An integer zero
                    // divisor throws DivideByZeroException, while double operands give infinity.
                    result = this.ChangeType( (dynamic) left.Value / (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.Modulo:
                    result = this.ChangeType( (dynamic) left.Value % (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.BitwiseAnd:
                    result = this.ChangeType( (dynamic) left.Value & (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.BitwiseOr:
                    result = this.ChangeType( (dynamic) left.Value | (dynamic) right.Value, expression.Type );
                    break;

                case ObjectExpressionKind.BitwiseXor:
                    result = this.ChangeType( (dynamic) left.Value ^ (dynamic) right.Value, expression.Type );
                    break;

                // A false return here lets OnBinaryVisiting report the kind as unexpected.
                default:
                    value = InvalidExpressionValue;
                    return false;
            }

            value = Value( result );
            return true;
        }

        #endregion
    }
}
