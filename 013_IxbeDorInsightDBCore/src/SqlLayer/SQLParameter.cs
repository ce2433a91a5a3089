using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Represents sql parameter
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}={Value}{HasType ? \":\" + Type : \"\", nq}")]
    [DataContract]
    public sealed class SQLParameter : ISQLExpression, ISQLOperand
    {
        #region Fields

        /// <summary>
        /// Name may stay null or empty until GetSQL assigns a generated one.
        /// </summary>
        private string _name;
        private object _value;
        private DbType _type;

        [System.Diagnostics.DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitParameterValue(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitParameterValue(this, context);
        }

        #endregion

        #region ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public SQLParameter(string name, object value)
            : this(name, value, SQLHelper.GetSqlDbType(value))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        public SQLParameter(string name, object value, DbType type)
            : this(type, value)
        {
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParameter"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public SQLParameter(object value)
            : this(SQLHelper.GetSqlDbType(value), value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParameter"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public SQLParameter(DbType type)
            : this(type, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParameter"/> class.
        /// </summary>
        public SQLParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLParameter"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        public SQLParameter(DbType type, object value)
        {
            // A null value is stored as DBNull.Value so the provider sends SQL NULL; only the
            // constructor does this, setting Value to null later keeps null.
            if (value == null)
            {
                Value = DBNull.Value;
            }
            else
            {
                Value = value;
            }
            // Type is kept as given even when the value was null, so a typed NULL can still be
            // sent.
            Type = type;
        }

        #endregion

        #region Properties

        [DataMember]
        public string Name
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public object Value
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _value; }
            set { _value = value; }
        }

        [DataMember]
        public DbType Type
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// DbType.Object counts as "no type"; HasType is false for it.
        /// </summary>
        public bool HasType
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return Type != DbType.Object; }
        }

        #endregion



        #region Methods

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns>List with one item = this</returns>
        public List<SQLParameter> GetParameters()
        {
            // A parameter is its own single parameter, so a tree walk that collects parameters
            // picks it up as a leaf.
            return new List<SQLParameter> { this };
        }

        /// <summary>
        /// Gets the SQL.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns> Parameter string for query</returns>
        public string GetSQL(QueryEnvironment environment)
        {
            // GetSQL mutates the parameter: an unnamed one receives "p" plus the environment
            // counter, which is then incremented, e.g. counter 3 gives "p3" and leaves 4.
            if (string.IsNullOrEmpty(Name))
            {
                // Because the name is stored, calling GetSQL again reuses "p3" and does not take a
                // new number.
                Name = "p" + environment.ParametersCount++;
            }
            else
            {
                // Spaces are stripped since provider parameter names cannot contain them; "order
                // id" becomes "orderid".
                Name = Name.Replace(" ", "");
            }
            // The provider for the current connection supplies the placeholder syntax around the
            // name.
            return DBManager.GetProvider(environment.ConnectionInfo).GetParamString(Name);
        }

        /// <summary>
        /// Prepares the name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string PrepareName(string value)
        {
            // Empty input is rejected with the same exception as null.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }
            return value.Replace(" ", string.Empty);
        }

        #endregion

        public string AliasNamePrefix { [System.Diagnostics.DebuggerStepThrough] get { return GetType().Name; } set { } }
    }
}
