using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// The SQL functions known to the query layer: the standard ones of the query templates file
    /// and the additional ones each tenant defines, with the text every DBMS renders them with.
    /// A representation names its arguments {0}, {1}, ...; for a function with a variable argument
    /// list the last placeholder takes the rest of the arguments, comma separated. A function with
    /// no representation renders as NAME(arg, ...).
    /// </summary>
    public sealed class QueryTemplateLoader
    {
        private static readonly Regex PlaceholderRegex = new Regex(@"\{(\d+)\}", RegexOptions.Compiled);

        private readonly Lazy<Dictionary<string, SQLFunctionDefinition>> _standardFunctions;

        private readonly ConcurrentDictionary<string, Dictionary<string, ISQLFunctionDefinition>> _additionalFunctions =
            new ConcurrentDictionary<string, Dictionary<string, ISQLFunctionDefinition>>(StringComparer.OrdinalIgnoreCase);

        private QueryTemplateLoader()
        {
            _standardFunctions = new Lazy<Dictionary<string, SQLFunctionDefinition>>(LoadStandardFunctions);
        }

        public static QueryTemplateLoader Instance { get; } = new QueryTemplateLoader();

        /// <summary>
        /// Set when the service serves several tenants; functions are then looked up in every
        /// tenant's additional list, not only the default one.
        /// </summary>
        public bool IsMultiTenant { get; set; }

        /// <summary>
        /// Standard functions plus the additional ones of the default tenant.
        /// </summary>
        public Dictionary<string, ISQLFunctionDefinition> SQLFunctions => GetSQLFunctions(string.Empty);

        public ExternalQueryTemplate QueryTemplate(string dbmsName)
        {
            return DBManager.GetQueryTemplate(dbmsName);
        }

        /// <summary>
        /// Standard functions plus the additional ones of the tenant, which win on equal names.
        /// </summary>
        public Dictionary<string, ISQLFunctionDefinition> GetSQLFunctions(string tenantId)
        {
            var result = _standardFunctions.Value.Values.ToDictionary(item => item.Name, item => (ISQLFunctionDefinition)item, StringComparer.OrdinalIgnoreCase);
            Dictionary<string, ISQLFunctionDefinition> additional;
            if (_additionalFunctions.TryGetValue(tenantId ?? string.Empty, out additional))
            {
                lock (additional)
                {
                    foreach (var item in additional.Values)
                    {
                        result[item.Name] = item;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Registers the tenant's own functions, replacing those of the same name; with
        /// clearExisting the tenant's earlier list is dropped first.
        /// </summary>
        public void SetAdditionSQlFunction(IEnumerable<ISQLFunctionDefinition> functions, string tenantId = "", bool clearExisting = false)
        {
            var tenantFunctions = _additionalFunctions.GetOrAdd(tenantId ?? string.Empty,
                key => new Dictionary<string, ISQLFunctionDefinition>(StringComparer.OrdinalIgnoreCase));
            lock (tenantFunctions)
            {
                if (clearExisting)
                {
                    tenantFunctions.Clear();
                }
                if (functions == null)
                {
                    return;
                }
                foreach (var item in functions.Where(item => item != null && !string.IsNullOrEmpty(item.Name)))
                {
                    tenantFunctions[item.Name] = item;
                }
            }
        }

        public bool TryGetSQLFunction(string name, ConnectionInformation connectionInformation, out ISQLFunctionDefinition definition)
        {
            definition = FindFunction(name);
            return definition != null;
        }

        /// <summary>
        /// True when the function is known and the DBMS can render it.
        /// </summary>
        public bool ContainsSQLFunction(string name, string dbmsName, ConnectionInformation connectionInformation = null)
        {
            var definition = FindFunction(name);
            return definition != null && GetRepresentation(definition, dbmsName) != null;
        }

        public string GetFunctionRepresentation(string name, string dbmsName, List<string> arguments, ConnectionInformation connectionInformation = null)
        {
            var definition = FindFunction(name);
            if (definition == null)
            {
                throw new InvalidOperationException($"SQL function '{name}' is not defined in {ExternalQueryTemplateLoader.QueryTemplatesFileName}.");
            }

            arguments = arguments ?? new List<string>();
            var representation = GetRepresentation(definition, dbmsName);
            if (string.IsNullOrEmpty(representation))
            {
                return $"{definition.Name}({string.Join(", ", arguments)})";
            }

            var last = -1;
            foreach (Match match in PlaceholderRegex.Matches(representation))
            {
                last = Math.Max(last, int.Parse(match.Groups[1].Value));
            }

            return PlaceholderRegex.Replace(representation, match =>
            {
                var index = int.Parse(match.Groups[1].Value);
                if (definition.Params && index == last)
                {
                    return string.Join(", ", arguments.Skip(index));
                }
                return index < arguments.Count ? arguments[index] : string.Empty;
            });
        }

        private ISQLFunctionDefinition FindFunction(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var found = FindAdditional(string.Empty, name);
            if (found == null && IsMultiTenant)
            {
                foreach (var tenant in _additionalFunctions.Keys)
                {
                    found = FindAdditional(tenant, name);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            if (found != null)
            {
                return found;
            }

            SQLFunctionDefinition standard;
            return _standardFunctions.Value.TryGetValue(name, out standard) ? standard : null;
        }

        private ISQLFunctionDefinition FindAdditional(string tenantId, string name)
        {
            Dictionary<string, ISQLFunctionDefinition> tenantFunctions;
            ISQLFunctionDefinition definition = null;
            if (_additionalFunctions.TryGetValue(tenantId, out tenantFunctions))
            {
                lock (tenantFunctions)
                {
                    tenantFunctions.TryGetValue(name, out definition);
                }
            }
            return definition;
        }

        /// <summary>
        /// The text the DBMS renders the function with ("" for NAME(...)), or null when the DBMS
        /// can not render it. A standard function is rendered by a DBMS whose template (or the
        /// default template) lists it.
        /// </summary>
        private static string GetRepresentation(ISQLFunctionDefinition definition, string dbmsName)
        {
            if (definition is SQLFunctionDefinition)
            {
                SQLFunctionDefinition templateDefinition;
                if (DBManager.GetQueryTemplate(dbmsName).FunctionDefinitions.TryGetValue(definition.Name, out templateDefinition)
                    && templateDefinition.DbmsNames.Count > 0)
                {
                    return templateDefinition.Representation ?? string.Empty;
                }
                return null;
            }

            string representation;
            if (definition.Representations != null && definition.Representations.TryGetValue(dbmsName ?? string.Empty, out representation))
            {
                return representation ?? string.Empty;
            }
            return null;
        }

        /// <summary>
        /// Reads the function definitions and, for each DBMS, the representation its template
        /// gives them.
        /// </summary>
        private static Dictionary<string, SQLFunctionDefinition> LoadStandardFunctions()
        {
            var all = new ExternalQueryTemplateLoader(ExternalQueryTemplateLoader.AllFunctions).ExternalQueryTemplate.FunctionDefinitions;
            foreach (var definition in all.Values)
            {
                foreach (var dbmsName in DBManager.Settings.Keys)
                {
                    var representation = GetRepresentation(definition, dbmsName);
                    if (representation != null)
                    {
                        definition.Representations[dbmsName] = representation;
                    }
                }
            }
            return new Dictionary<string, SQLFunctionDefinition>(all, StringComparer.OrdinalIgnoreCase);
        }
    }
}
