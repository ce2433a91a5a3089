namespace IxbeDor.Insight.DBCore.SqlLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;

    /// <summary>
    /// Represents an SQL parameter.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The name of the <see cref="SqlParam"/> is considered to be platform-independent:
    /// all SQL code generated MUST use names for sql params.
    /// When the name contains spaces, during SQL generation these spaces will be removed
    /// for output string but the name of the <see cref="SqlParam"/> itself will remain unchanged
    /// and this name MUST be used for params mapping.
    /// </para>
    /// </remarks>
    [DebuggerDisplay("{" + nameof(Name) + "}" + " = " + "{" + nameof(Value) + "}" + "{" + nameof(HasType) + " ? \": \" + " + nameof(Type) + " : \"\", nq}")]
    public sealed class SqlParam : ISqlExpression
    {
        /// <summary>
        /// Prefix for the unnamed parameters.
        /// </summary>
        private const string UnnamedParametrNamePrefix = "p";

        private string _aliasPrefix;

        #region ISqlExpression

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitParameterValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitParameterValue(this, context);
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Creates an instance of <see cref="SqlParam"/>.
        /// </summary>
        public SqlParam()
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="SqlParam"/>.
        /// </summary>
        /// <param name="value">Parameter value.</param>
        public SqlParam(object value)
            : this(null, value, null)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="SqlParam"/>.
        /// </summary>
        /// <param name="type">Parameter DB-type.</param>
        public SqlParam(DbType type)
            : this(null, null, type)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="SqlParam"/>.
        /// </summary>
        /// <param name="type">Parameter DB-type.</param>
        /// <param name="value">Parameter value.</param>
        public SqlParam(DbType type, object value)
            : this(null, value, type)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="SqlParam"/>.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="type">Parameter DB-type.</param>
        public SqlParam(string name, object value, DbType? type = null)
        {
            // A null name becomes empty, which marks the parameter as unnamed during SQL
            // generation. A null value becomes DBNull.Value so that it is passed as a database
            // NULL.
            Name = name ?? string.Empty;
            Value = value ?? DBNull.Value;
            // When no type is given, it is inferred from the value as passed in, before any DBNull
            // substitution.
            Type = type ?? SqlHelper.GetSqlDbType(value);
        }

        #endregion

        #region Public API.

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This value is platform-independent: DBMS-specific param prefixes should NOT be included.
        /// </para>
        /// </remarks>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets the DB-type of the parameter.
        /// </summary>
        public DbType Type { get; }

        /// <summary>
        /// Gets the logic value indicating whether the parameter has specified DB-type or not.
        /// </summary>
        public bool HasType => Type != DbType.Object;

        /// <summary>
        /// Creates an instance of <see cref="SqlParam"/>.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="type">Parameter DB-type.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlParam Create(string name, DbType? type = null, object value = null) => new SqlParam(name, value, type);

        /// <summary>
        /// Creates a copy of given parameter with the specified value.
        /// </summary>
        /// <param name="value">Value for new param.</param>
        /// <returns>New instance of Sqlparam.</returns>
        public SqlParam WithValue(object value) => new SqlParam(Name, value, Type);

        /// <summary>
        /// Prepares name of the <see cref="SqlParam"/>.
        /// </summary>
        /// <param name="value">Name to prepare.</param>
        /// <returns>Prepared name.</returns>
        public static string PrepareName(string value)
        {
            // An empty string is rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Only spaces are removed; for example "Order Id" becomes "OrderId".
            return value.Replace(" ", string.Empty);
        }

        #endregion

        /// <summary>
        /// A parameter reports itself as its only parameter.
        /// </summary>
        List<SqlParam> ISqlExpression.GetParameters() => new List<SqlParam>(1) { this };

        #region ISqlCode

        /// <summary>
        /// Gets or sets prefix of aliases or compound names for the element.
        /// </summary>
        public string AliasPrefix
        {
            get
            {
                // An unset or empty prefix falls back to the parameter name.
                if (string.IsNullOrEmpty(_aliasPrefix))
                {
                    return Name;
                }

                return _aliasPrefix;
            }

            set => _aliasPrefix = value;
        }

        /// <summary>
        /// Returns a text corresponding to current SQL item.
        /// </summary>
        /// <param name="environment">SQL query generation environment.</param>
        /// <returns>Corresponding text.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            string paramName;
            // An unnamed parameter receives "p" plus the environment counter, and the counter then
            // advances. Example: with the counter at 3 it is named "p3" and the counter becomes 4.
            if (string.IsNullOrEmpty(Name))
            {
                paramName = $"{UnnamedParametrNamePrefix}{environment.ParametersCounter}";
                environment.ParametersCounter++;
            }
            else
            {
                paramName = Name.Replace(" ", string.Empty);
            }

            // The generated name is written back into Name. Later calls therefore reuse it instead
            // of consuming a new counter value, and parameter mapping can find it by that name.
            Name = paramName;

            // The provider adds the vendor-specific parameter marker to the bare name.
            var provider = DBManager.GetProvider(environment.ConnectionInfo);
            return provider.GetParamString(paramName);
        }

        #endregion
    }
}
