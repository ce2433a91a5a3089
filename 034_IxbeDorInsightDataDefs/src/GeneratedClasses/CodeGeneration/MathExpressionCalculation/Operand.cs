/*
 * Wraps one value for math-expression evaluation. On construction the value is normalized to a few
 * CLR types (long, double, DateTime, Guid, string, bool) and tagged with an ETypeKind. Arithmetic,
 * equality and comparison operators look up a delegate in Operation's dictionaries by the runtime
 * types of the values: first the exact pair, then the swapped pair for commutative operations,
 * then the (object, object) entry. Null and DBNull values propagate: arithmetic yields
 * Operand.Null and ordering comparisons yield false. ConvertToType coerces the stored value to a
 * requested kind through IConvertible and Constants.DefaultCulture.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils.KPITypes;
using log4net;
using LogManager = log4net.LogManager;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation
{
    public class Operand
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(Operand));
        public const string FunctionName_ConvertToType = "ConvertToType";
        /// <summary>
        /// Holds the normalized value, or null after normalization of null, DBNull or Type.Missing.
        /// It is only assigned in the constructors.
        /// </summary>
        private object _object;
        /// <summary>
        /// Set together with _object by ConvertToSupportedType or the copy path. For runtime types
        /// not listed there it keeps its default value.
        /// </summary>
        private ETypeKind _typeKind;

        public Operand()
            : this(null)
        {
        }

        /// <summary>
        /// Passing an existing Operand copies its value and kind instead of wrapping it. So new
        /// Operand(someOperand) never nests, and the source's normalization is kept without running
        /// it again.
        /// </summary>
        public Operand(object aObject)
        {
            Operand arg = aObject as Operand;
            if (arg != null)
            {
                _object = arg._object;
                _typeKind = arg._typeKind;
                return;
            }

            _object = aObject;
            ConvertToSupportedType();
        }

        /// <summary>
        /// Builds a fresh instance on each access. Callers can't rely on reference identity with
        /// it; IsNull is the check to use.
        /// </summary>
        public static Operand Null => new Operand();

        public object Value => _object;

        public ETypeKind TypeKind => _typeKind;

        /// <summary>
        /// True for a null reference and for DBNull.Value. The operators below use it to
        /// short-circuit before any delegate lookup.
        /// </summary>
        public bool IsNull
        {
            get
            {
                if (_object != null)
                {
                    return _object == DBNull.Value;
                }
                return true;
            }
        }

        public static Operand operator +(Operand aLeft, Operand aRight)
        {
            return DoOperation(aLeft, aRight, Operation.SumOperations, true);
        }

        public static Operand operator -(Operand aLeft, Operand aRight)
        {
            return DoOperation(aLeft, aRight, Operation.SubtractionOperations, false);
        }

        public static Operand operator +(Operand aOperand)
        {
            return DoOperation(aOperand, Operation.UnaryPlusOperations);
        }

        public static Operand operator -(Operand aOperand)
        {
            return DoOperation(aOperand, Operation.UnaryMinusOperations);
        }

        public static Operand operator *(Operand aLeft, Operand aRight)
        {
            return DoOperation(aLeft, aRight, Operation.MultiplicationOperations, true);
        }

        public static Operand operator /(Operand aLeft, Operand aRight)
        {
            return DoOperation(aLeft, aRight, Operation.DivisionOperations, false);
        }

        /// <summary>
        /// Two null references are equal. Two operands whose values are null or DBNull are also
        /// equal. A null value never equals a non-null one. Only when both values are present does
        /// the comparison go to Operation.EqualsOperations, with argument swapping allowed.
        /// </summary>
        public static bool operator ==(Operand aLeft, Operand aRight)
        {
            if (ReferenceEquals(aLeft, null))
            {
                return ReferenceEquals(aRight, null);
            }

            if (ReferenceEquals(aRight, null))
            {
                return false;
            }

            if (aLeft.IsNull)
            {
                return aRight.IsNull;
            }

            if (aRight.IsNull)
            {
                return false;
            }

            return DoOperation(aLeft, aRight, Operation.EqualsOperations, true);
        }

        public static bool operator !=(Operand aLeft, Operand aRight)
        {
            return !(aLeft == aRight);
        }

        /// <summary>
        /// Only this operator calls Operation.MathMoreOperations. The other ordering operators are
        /// built from it by swapping or negating arguments. It is not commutative, so (b, a) is
        /// never tried for a &gt; b.
        /// </summary>
        public static bool operator >(Operand aLeft, Operand aRight)
        {
            if (aLeft.IsNull || aRight.IsNull)
            {
                return false;
            }

            return DoOperation(aLeft, aRight, Operation.MathMoreOperations, false);
        }

        /// <summary>
        /// a &lt; b is evaluated as b &gt; a.
        /// </summary>
        public static bool operator <(Operand aLeft, Operand aRight)
        {
            if (aLeft.IsNull || aRight.IsNull)
            {
                return false;
            }

            return aRight > aLeft;
        }

        /// <summary>
        /// This is the negation of a &gt; b, not a separate less-or-equal lookup. The null guard is
        /// needed: without it, a null operand would make &gt; return false and this would return
        /// true.
        /// </summary>
        public static bool operator <=(Operand aLeft, Operand aRight)
        {
            if (aLeft.IsNull || aRight.IsNull)
            {
                return false;
            }

            return !(aLeft > aRight);
        }

        /// <summary>
        /// a &gt;= b is evaluated as !(b &gt; a). Like &lt;=, it returns false when either side is
        /// null.
        /// </summary>
        public static bool operator >=(Operand aLeft, Operand aRight)
        {
            if (aLeft.IsNull || aRight.IsNull)
            {
                return false;
            }

            return !(aRight > aLeft);
        }

        /// <summary>
        /// A null value gives false here. The implicit bool conversion also gives false for it. So
        /// an operand with a null value is false both as itself and when negated.
        /// </summary>
        public static bool operator !(Operand aOperand)
        {
            if (aOperand.IsNull)
            {
                return false;
            }

            return !aOperand.ToBoolean();
        }

        /// <summary>
        /// ToBoolean maps a null value to false. Non-boolean values go through
        /// IConvertible.ToBoolean, which can throw, for example for a non-numeric string that is
        /// not "True"/"False".
        /// </summary>
        public static implicit operator bool(Operand arg)
        {
            return arg.ToBoolean();
        }

        /// <summary>
        /// Boxes any struct and normalizes it in the constructor. For example, an int 5 becomes a
        /// long 5 with kind Int, and a decimal becomes a double.
        /// </summary>
        public static implicit operator Operand(ValueType aArgument)
        {
            return new Operand(aArgument);
        }

        public static implicit operator Operand(string aArgument)
        {
            return new Operand(aArgument);
        }

        public static implicit operator Operand(KPIDateTime aArgument)
        {
            return new Operand(aArgument);
        }

        /// <summary>
        /// Returns null for a null value and the stored object when it already has the CLR type
        /// that IsMatchType expects for aType. Otherwise it converts. For example, string "12" with
        /// aType Int gives long 12 via ToInt64, and long 12 with aType String gives "12". Values
        /// that don't implement IConvertible throw ApplicationException unless they already match.
        /// </summary>
        public object ConvertToType(ETypeKind aType)
        {
            if (IsNull)
            {
                return null;
            }

            if (_object == Type.Missing)
            {
                return Type.Missing;
            }

            if (IsMatchType(aType))
            {
                return _object;
            }

            IConvertible convertible = _object as IConvertible;
            if (convertible == null)
            {
                throw new ApplicationException($"Can't convert expression variable from C# type '{_object.GetType().FullName}' to ETypeKind '{aType}'");
            }

            IFormatProvider defaultCulture = Constants.DefaultCulture;
            switch (aType)
            {
                case ETypeKind.Bool:
                    return convertible.ToBoolean(defaultCulture);
                case ETypeKind.Float:
                    return convertible.ToDouble(defaultCulture);
                case ETypeKind.Guid:
                    // Guid has no IConvertible conversion, so the value's text form is parsed.
                    // Text that is not a valid Guid throws from the Guid constructor.
                    return new Guid(_object.ToString());
                case ETypeKind.DateTime:
                    if (_object is DateTime)
                    {
                        return _object;
                    }

                    // Numeric values are read as tick counts. For example, long 0 becomes
                    // DateTime.MinValue. A double is truncated to long by ToInt64 before being
                    // used as ticks.
                    if (TypeKind == ETypeKind.Int || TypeKind == ETypeKind.Float)
                    {
                        return new DateTime(convertible.ToInt64(defaultCulture));
                    }

                    // Any other kind, such as a string, is parsed as date text using the default
                    // culture.
                    return DateTime.Parse(_object.ToString(), defaultCulture);
                case ETypeKind.Int:
                    return convertible.ToInt64(defaultCulture);
                case ETypeKind.String:
                    return convertible.ToString(defaultCulture);
                // For kinds without a case, the value is returned unchanged. This matches
                // IsMatchType returning true for such kinds.
                default:
                    return _object;
            }
        }

        public override string ToString()
        {
            if (_object != null)
            {
                return _object.ToString();
            }

            return string.Empty;
        }

        public string GetDebugInfo()
        {
            if (_object != null)
            {
                return $"Type = {_object.GetType().FullName}; Value = {_object}";
            }

            return "null";
        }

        /// <summary>
        /// Treats a null value as an identity for addition. If both are null, aRight is returned,
        /// so the result is still null. Plain + would instead turn either null side into
        /// Operand.Null.
        /// </summary>
        public static Operand SumWithIgnoringNullValues(Operand aLeft, Operand aRight)
        {
            if (aLeft.IsNull)
            {
                return aRight;
            }

            if (aRight.IsNull)
            {
                return aLeft;
            }

            return aLeft + aRight;
        }

        /// <summary>
        /// The boolean variant has no null guard. Callers (== and &gt;) must rule out IsNull first,
        /// because GetType is called on both values. The lookup order is the exact type pair, then
        /// the swapped pair with swapped arguments when aIsCommutativeOperation is set, then the
        /// (object, object) entry.
        /// </summary>
        private static bool DoOperation(Operand aLeft, Operand aRight, Dictionary<Pair<Type, Type>, Operation.BinaryBooleanOperationDelegate> aOperations, bool aIsCommutativeOperation)
        {
            Type leftType = aLeft._object.GetType();
            Type rightType = aRight._object.GetType();
            if (aOperations.TryGetValue(new Pair<Type, Type>(leftType, rightType), out var operation))
            {
                return operation(aLeft._object, aRight._object);
            }

            if (aIsCommutativeOperation && aOperations.TryGetValue(new Pair<Type, Type>(rightType, leftType), out operation))
            {
                return operation(aRight._object, aLeft._object);
            }

            aOperations.TryGetValue(new Pair<Type, Type>(typeof(object), typeof(object)), out operation);
            return operation(aLeft._object, aRight._object);
        }

        /// <summary>
        /// Example: long + double tries (long, double), then (double, long) with the arguments
        /// swapped, because + is commutative, then (object, object). Subtraction and division skip
        /// the swapped step, so argument order is never changed for them.
        /// </summary>
        private static Operand DoOperation(Operand aLeft, Operand aRight, Dictionary<Pair<Type, Type>, Operation.BinaryOperationDelegate> aOperations, bool aIsCommutativeOperation)
        {
            if (aLeft.IsNull || aRight.IsNull)
            {
                return Null;
            }

            Type leftType = aLeft._object.GetType();
            Type rightType = aRight._object.GetType();
            object value;
            if (aOperations.TryGetValue(new Pair<Type, Type>(leftType, rightType), out var operation))
            {
                value = operation(aLeft._object, aRight._object);
            }
            else if (aIsCommutativeOperation && aOperations.TryGetValue(new Pair<Type, Type>(rightType, leftType), out operation))
            {
                value = operation(aRight._object, aLeft._object);
            }
            else
            {
                aOperations.TryGetValue(new Pair<Type, Type>(typeof(object), typeof(object)), out operation);
                value = operation(aLeft._object, aRight._object);
            }

            // The result is wrapped in a new Operand, so it is normalized again. For instance, an
            // int returned by a delegate becomes a long with kind Int.
            return new Operand(value);
        }

        /// <summary>
        /// Unary lookup uses the single runtime type of the value and falls back to the
        /// typeof(object) entry. A null value yields Operand.Null.
        /// </summary>
        private static Operand DoOperation(Operand aOperand, Dictionary<Type, Operation.UnaryOperationDelegate> aOperations)
        {
            if (aOperand.IsNull)
            {
                return Null;
            }

            Type type = aOperand._object.GetType();
            object value;
            if (aOperations.TryGetValue(type, out var operation))
            {
                value = operation(aOperand._object);
            }
            else
            {
                aOperations.TryGetValue(typeof(object), out operation);
                value = operation(aOperand._object);
            }

            return new Operand(value);
        }

        /// <summary>
        /// This normalization keeps the delegate tables small. Integers are always long, floating
        /// values are always double, and KPIDateTime is rebuilt as a DateTime from its Ticks. A
        /// null value is stored with kind String.
        /// </summary>
        private void ConvertToSupportedType()
        {
            if (_object != null)
            {
                Type type = _object.GetType();
                if (type == typeof(int))
                {
                    _object = (long)(int)_object;
                    _typeKind = ETypeKind.Int;
                }
                else if (type == typeof(float))
                {
                    _object = (double)(float)_object;
                    _typeKind = ETypeKind.Float;
                }
                else if (type == typeof(decimal))
                {
                    // Converting decimal to double can lose precision, for example 0.1m becomes
                    // the nearest double.
                    _object = (double)(decimal)_object;
                    _typeKind = ETypeKind.Float;
                }
                else if (type == typeof(short))
                {
                    _object = (long)(short)_object;
                    _typeKind = ETypeKind.Int;
                }
                else if (type == typeof(DateTime))
                {
                    _typeKind = ETypeKind.DateTime;
                }
                else if (type == typeof(KPIDateTime))
                {
                    _object = new DateTime(((KPIDateTime)_object).Ticks);
                    _typeKind = ETypeKind.DateTime;
                }
                else if (type == typeof(long))
                {
                    _typeKind = ETypeKind.Int;
                }
                else if (type == typeof(double))
                {
                    _typeKind = ETypeKind.Float;
                }
                else if (type == typeof(Guid))
                {
                    _typeKind = ETypeKind.Guid;
                }
                else if (type == typeof(string))
                {
                    _typeKind = ETypeKind.String;
                }
                else if (type == typeof(bool))
                {
                    _typeKind = ETypeKind.Bool;
                }
                else if (_object == DBNull.Value || _object == Type.Missing)
                {
                    _object = null;
                    _typeKind = ETypeKind.String;
                }
            }
            else
            {
                _typeKind = ETypeKind.String;
            }
        }

        /// <summary>
        /// Used by the bool conversion and by the ! operator. A null value maps to false before any
        /// cast.
        /// </summary>
        private bool ToBoolean()
        {
            object result = ConvertToType(ETypeKind.Bool);
            if (result == null)
            {
                return false;
            }

            return (bool)result;
        }

        /// <summary>
        /// Defines the stored CLR type that counts as already converted for each kind. These are
        /// the same types ConvertToSupportedType produces, for example long for Int and double for
        /// Float.
        /// </summary>
        private bool IsMatchType(ETypeKind aType)
        {
            if (_object == null)
            {
                return false;
            }

            Type type = _object.GetType();
            switch (aType)
            {
                case ETypeKind.Bool:
                    return type == typeof(bool);
                case ETypeKind.DateTime:
                    return type == typeof(DateTime);
                case ETypeKind.Float:
                    return type == typeof(double);
                case ETypeKind.Guid:
                    return type == typeof(Guid);
                case ETypeKind.Int:
                    return type == typeof(long);
                case ETypeKind.String:
                    return type == typeof(string);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Value equality compares the stored object with object.Equals and also compares the
        /// kinds. Unlike ==, it never consults Operation. So Operand(1L) and Operand(1.0) are not
        /// Equals, because their boxed types and kinds differ.
        /// </summary>
        public bool Equals(Operand obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return Equals(obj._object, _object) && Equals(obj._typeKind, _typeKind);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Uses an exact type check, so an instance of a derived class is never equal to a
            // plain Operand.
            if (obj.GetType() != typeof(Operand))
                return false;
            return Equals((Operand)obj);
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, which keeps the hash consistent with
        /// Equals. A null value contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return ((_object != null ? _object.GetHashCode() : 0) * 397) ^ _typeKind.GetHashCode();
        }
    }
}
