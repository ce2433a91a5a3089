/*
 * Collects the stored query parameters used in a mapping document's derived-field expressions,
 * source filters and join conditions, holds a value for each, and substitutes those values into
 * either a statement tree or raw SQL text. The constructor gathers the statements, walks them with
 * the nested ParameterFinder to list each parameter definition once, seeds values from the
 * project's parameter defaults, then applies any caller-supplied values by parameter id. The
 * Values map, keyed by parameter representation, is shared by the indexers, SetParametersValues
 * and both ReplaceParameters overloads. Both replace paths also turn the from/to date placeholders
 * into the Interval bounds, shifted back by the data source's time shift.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataProcessing
{
    public sealed class QueryParameters
    {

        /// <summary>
        /// Placeholder names for the interval bounds, built through the same
        /// QueryUtils.GetParameterName call as stored-parameter names so the SQL-text path can find
        /// them.
        /// </summary>
        private readonly String FromDateName = QueryUtils.GetParameterName(ECustomQueryParameter.FromDate.ToString());
        private readonly String ToDateName = QueryUtils.GetParameterName(ECustomQueryParameter.ToDate.ToString());


        /// <summary>
        /// project must be non-null; a null document gets past this check but makes InitParameters
        /// throw. Document is assigned before InitParameters because FindStatements and the finders
        /// read the property, not only the argument.
        /// </summary>
        public QueryParameters(IDBMappingDocument document, Project project, DateTimeInterval interval = null, IDictionary<Guid, object> parameterValues = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }


            Document = document;
            Interval = interval;
            DeploySource = project.SolutionConfiguration.DataSource.Document;
            // Parameter definitions are looked up through the project whenever needed: for
            // defaults at construction and for value types while rendering SQL.
            LoadParameter = id => project.GetParameter(id, null);
            InitParameters(document, parameterValues);
        }


        private Func<Guid, Parameter> LoadParameter { get; }

        private IDictionary<string, object> Values { get; set; }

        private DataSource DeploySource { get; }

        public DateTimeInterval Interval { get; set; }

        public IDBMappingDocument Document { get; }

        public ReadOnlyCollection<CustomQueryParameter> Parameters { get; private set; }

        public bool HasParameters
        {
            // When this is false, both ReplaceParameters overloads return without touching their
            // input.
            get { return Values.Count != 0 || Interval != null; }
        }

        public object this[string name]
        {
            get { return Values[name]; }
            // Setting an unknown name adds a new entry, which statement replacement will use, but
            // the SQL-text path only walks Parameters.
            set { Values[name] = value; }
        }

        public object this[CustomQueryParameter parameter]
        {
            get
            {
                if (parameter == null)
                {
                    throw new ArgumentNullException("parameter");
                }

                return Values[parameter.Representation];
            }
            set
            {
                if (parameter == null)
                {
                    throw new ArgumentNullException("parameter");
                }

                Values[parameter.Representation] = value;
            }
        }

        /// <summary>
        /// Order matters: SetParametersValues writes only for parameters already in Parameters, and
        /// only after the defaults are loaded, so caller values override defaults.
        /// </summary>
        private void InitParameters(IDBMappingDocument document, IDictionary<Guid, object> parameterValues)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            var statements = FindStatements(document);
            Parameters = GetParameters(statements).ToReadOnlyList();
            Values = GetParametersValues();
            if (parameterValues != null)
            {
                SetParametersValues(parameterValues);
            }
        }

        private List<BaseStatement> FindStatements(IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }


            // Pairs every document item with every root source, keeps pairs where the source links
            // to the item's id and the link yields a derived field, and takes that field's
            // transformation expression. Example: two items and three root sources give six pairs,
            // and only linked pairs with a derived field contribute.
            var result = (from dimension in document.Items from source in document.DBMapping.RootSources
                          select new { dimension, source })
                        .Select(a => new { a.dimension, a.source, link = a.source.FindLink(a.dimension.Id) })
                        .Where(a => a.link != null)
                        .Select(a => new { a.dimension, a.source, a.link, derived = a.link.DerivedField(document) })
                        .Where(a => a.derived != null)
                        .Select(a => a.derived.TransformationExpression)
                        .ToList<BaseStatement>();


            // Filters and non-empty join conditions of every mapping source are scanned too, so
            // parameters used only there are still collected.
            foreach (var source in Document.MappingSources())
            {
                if (source.TimeFilter != null)
                {
                    result.Add(source.TimeFilter);
                }

                if (source.DataFilter != null)
                {
                    result.Add(source.DataFilter);
                }

                if (!source.JoinCondition.IsNullOrEmpty())
                {
                    result.Add(source.JoinCondition);
                }
            }


            return result;
        }

        private BaseOperand GetExpression(DateTime datetime)
        {
            // The date text is formatted with Constants.DefaultCulture, the same culture
            // ReplaceParameter uses for stored values.
            return new Constant(ShiftParameters(datetime).ToString(Constants.DefaultCulture), ETypeKind.DateTime);
        }

        private ISqlExpression GetSqlExpression(DateTime datetime)
        {
            var date = ShiftParameters(datetime);
            return new SqlConstant(DbType.DateTime, date);
        }

        /// <summary>
        /// Moves a bound into the source's time base by subtracting TimeShift hours. The first root
        /// source's on-demand data source takes priority over the deployed one. Example: a
        /// TimeShift of 3 turns 12:00 into 09:00.
        /// </summary>
        private DateTime ShiftParameters(DateTime datetime)
        {
            var dataSource = Document.DBMapping.RootSources[0].GetOnDemandDataSource() ?? DeploySource;
            return datetime.AddHours(-dataSource.TimeShift);
        }

        public BaseStatement ReplaceParameters(BaseStatement statement)
        {
            if (statement == null || !HasParameters)
            {
                return statement;
            }


            // A clone is needed because the finder writes replacement operands straight into
            // expression element lists, so the caller's statement, possibly owned by the document,
            // stays unchanged.
            var result = (BaseStatement)statement.Clone();
            var finder = new ParameterFinder(Document);
            finder.Replace(result, ReplaceParameter);
            return result;
        }

        public BaseOperand ReplaceParameter(CustomQueryParameterOperand operand)
        {
            if (operand == null)
            {
                throw new ArgumentNullException("operand");
            }


            var parameterType = operand.Parameter.QueryParameterType;
            // A stored-parameter operand is replaced only when a value exists for its representation.
            // Otherwise it falls through and throws below.
            if (parameterType == ECustomQueryParameter.Parameter && Values.ContainsKey(operand.Parameter.Representation))
            {
                var valueType = operand.Parameter.Parameter.Document.ValueType;
                var value = Values[operand.Parameter.Representation];
                // A null value becomes a NullOperand rather than a constant.
                if (value == null)
                {
                    return new NullOperand();
                }

                // IConvertible values are formatted with Constants.DefaultCulture, and others fall
                // back to ToString(). The constant is typed with the parameter definition's value
                // type.
                var representation = (value as IConvertible)?.ToString(Constants.DefaultCulture) ?? value.ToString();
                return new Constant(representation, valueType);
            }


            // Date placeholders are replaced only when an interval is set; without one they reach
            // the throw below.
            if (parameterType == ECustomQueryParameter.FromDate && Interval != null)
            {
                return GetExpression(Interval.From);
            }

            if (parameterType == ECustomQueryParameter.ToDate && Interval != null)
            {
                return GetExpression(Interval.To);
            }

            throw new ArgumentException($@"CustomQueryParameterOperand of type {parameterType} is not supported");
        }

        public void ReplaceParameters(StringBuilder query)
        {
            if (query == null || !HasParameters)
            {
                return;
            }


            // Constants are rendered for the connection that Document.GetOnDemandConnection
            // returns when given the deployed source's connection.
            var env = new SqlQueryEnvironment(Document.GetOnDemandConnection(DeploySource.Connection));
            foreach (var parameter in Parameters)
            {
                var name = QueryUtils.GetParameterName(parameter.Representation);
                // Every parameter value is rendered as a SQL constant of the parameter's own value
                // type.
                var valueType = LoadParameter(parameter.Parameter.Id).ValueType.ToDbType();
                // Every entry in Parameters has a key in Values from GetParametersValues, so this
                // lookup finds a value, which may be null.
                var value = new SqlConstant(valueType, Values[parameter.Representation]).GetSql(env);
                // StringBuilder.Replace substitutes every occurrence of the name in the text.
                query.Replace(name, value);
            }

            // The bounds go through the same time shift as in the statement path and are rendered
            // as DateTime SQL constants.
            if (Interval != null)
            {
                var fromExpression = GetSqlExpression(Interval.From);
                var toExpression = GetSqlExpression(Interval.To);
                query.Replace(FromDateName, fromExpression.GetSql(env));
                query.Replace(ToDateName, toExpression.GetSql(env));
            }
        }

        /// <summary>
        /// A null map does nothing, and ids that match no collected parameter are ignored. A stored
        /// null later becomes a NullOperand in statement replacement.
        /// </summary>
        public void SetParametersValues(IDictionary<Guid, object> values)
        {
            if (values == null)
            {
                return;
            }


            foreach (var parameter in Parameters)
            {
                if (parameter.Parameter != null && values.ContainsKey(parameter.Parameter.Id))
                {
                    Values[parameter.Representation] = values[parameter.Parameter.Id];
                }
            }
        }

        private List<CustomQueryParameter> GetParameters(ICollection<BaseStatement> statements)
        {
            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }


            var finder = new ParameterFinder(Document);
            var result = new List<CustomQueryParameter>();
            var set = new HashSet<Guid>();
            // Keeps only stored parameters that have a definition, once per definition id, in
            // first-seen order. FromDate and ToDate placeholders are skipped because Interval
            // supplies them.
            Action<CustomQueryParameter> addParameter=  parameter =>
                {
                    if (parameter.QueryParameterType == ECustomQueryParameter.Parameter
                        && parameter.Parameter != null
                        && !set.Contains(parameter.Parameter.Id))
                    {
                        set.Add(parameter.Parameter.Id);
                        result.Add(parameter);
                    }
                };

            // One finder serves all statements; Find resets its callback on each call, and
            // ReplaceParameter stays null, so it runs only in collecting mode.
            statements.ForEach(st => finder.Find(st, addParameter));
            return result;
        }

        private IDictionary<string, object> GetParametersValues()
        {
            var result = new Dictionary<string, object>(Parameters.Count);
            foreach (var parameter in Parameters)
            {
                var p = LoadParameter(parameter.Parameter.Id);
                // Each value starts as the project parameter's default. Add throws
                // ArgumentException if two collected parameters share a representation.
                result.Add(parameter.Representation, p.DefaultValue);
            }

            return result;
        }



        /// <summary>
        /// Statement visitor with two modes, chosen by which delegate is set: it collects
        /// parameters through FindAction or overwrites parameter operands through ReplaceParameter.
        /// Each QueryParameters method creates its own instance, so one finder never runs in both
        /// modes.
        /// </summary>
        private class ParameterFinder : StatementVisitorBase
        {
            private readonly IDBMappingDocument Document;

            private Func<CustomQueryParameterOperand, BaseOperand> ReplaceParameter;

            private Action<CustomQueryParameter> FindAction;



            public ParameterFinder(IDBMappingDocument document)
             
            {
                if (document == null)
                {
                    throw new ArgumentNullException("document");
                }

                this.Document = document;
            }



            public void Find(BaseStatement statement, Action<CustomQueryParameter> findAction)
            {
                if (statement == null)
                {
                    throw new ArgumentNullException("statement");
                }

                if (findAction == null)
                {
                    throw new ArgumentNullException("findAction");
                }

                FindAction = findAction;
                Visit(statement);
            }

            public void Replace(BaseStatement statement, Func<CustomQueryParameterOperand, BaseOperand> replaceParameter)
            {
                if (statement == null)
                {
                    throw new ArgumentNullException("statement");
                }

                if (replaceParameter == null)
                {
                    throw new ArgumentNullException("replaceParameter");
                }

                ReplaceParameter = replaceParameter;
                Visit(statement);
            }

            public override void Visit(MathExpression mathExpression)
            {
                if (mathExpression == null)
                {
                    throw new ArgumentNullException("mathExpression");
                }

                // The loop goes by index so a replacement can be stored back at the same position
                // in ExpressionElements.
                for (int i = 0; i < mathExpression.ExpressionElements.Count; i++)
                {
                    var element = mathExpression.ExpressionElements[i];

                    var parameter = element as CustomQueryParameterOperand;
                    if (parameter != null)
                    {
                        // In replace mode the operand itself is swapped out; in find mode it is
                        // visited so that FindAction receives its parameter.
                        if (ReplaceParameter != null)
                        {
                            mathExpression.ExpressionElements[i] = ReplaceParameter(parameter);
                        }
                        else
                        {
                            Visit(parameter);
                        }
                    }

                    else if (element is BaseOperand)
                    {
                        // Other operands and operators go to the base visitor's overloads.
                        Visit((BaseOperand)element);
                    }

                    else if (element is Operator)
                    {
                        Visit((Operator)element);
                    }
                }
            }

            public override void Visit(CustomQueryParameterOperand customQueryParameter)
            {
                if (customQueryParameter == null)
                {
                    throw new ArgumentNullException("customQueryParameter");
                }

                // Does nothing when no FindAction is set, as in replace mode.
                FindAction?.Invoke(customQueryParameter.Parameter);
            }

            public override void Visit(FieldOperand fieldOperand)
            {
                if (fieldOperand == null)
                {
                    throw new ArgumentNullException("fieldOperand");
                }

                // Derived fields referenced by a field operand are followed into their
                // transformation expressions, so parameters nested there are found too. A replace
                // leaves them, as they belong to the shared document.
                var field = Document.DBMapping.FindField(fieldOperand.TableAlias, fieldOperand.FieldId).Item1;
                var derived = field as DerivedField;
                if (derived != null && ReplaceParameter == null && !derived.TransformationExpression.IsNullOrEmpty())
                {
                    Visit(derived.TransformationExpression);
                }
            }

        }

    }
}
