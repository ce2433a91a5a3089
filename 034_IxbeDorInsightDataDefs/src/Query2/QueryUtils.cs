/*
 * Rewrites SQL text and its parameter list so they fit the target database, and runs the rewritten
 * text. RearrangeParameters walks a StringBuilder, skips quoted literals, and replaces each
 * positional parameter symbol or parameter name. The replacement comes from GetParameterName and
 * is either a provider parameter name or an inline literal. It returns only the parameters that
 * still need binding, in the order they appear in the text. ToSqlParams strips names the same way
 * GetParameterName does, so bound names match the names in the text. Two lookup tables built in
 * the static constructor translate date-format patterns into integer codes and MySQL format
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using System.Collections;
using System.Collections.Concurrent;
namespace IxbeDor.Insight.DataDefs.Query2
{
    public class QueryUtils : LightQueryUtils
    {
        /// <summary>
        /// Representation (Format) in OpenRowSet of Date Time
        /// </summary>
        public static readonly Dictionary<string, int> Formats = new Dictionary<string, int>();
        /// <summary>
        /// Uses the same pattern keys as Formats, but each maps to a MySQL format string. Both
        /// tables are filled only by the static constructor.
        /// </summary>
        public static readonly Dictionary<string, string> MySQLFormats = new Dictionary<string, string>();
        /// <summary>
        /// Rearrange Parameter to match information representation
        /// </summary>
        /// <param name="tableGroup">Should have TableGroup as CachedTableGroup will throw size exceed exception </param>
        public static List<ParameterContainer> RearrangeParameters(DataRowMapper mapper, StringBuilder query, TableGroup tableGroup, List<ParameterContainer> parameters, DataSource information = null)
        {
            // Without a source the query is for the group's own connection.
            information = information ?? tableGroup.NamedConnectionInfo;
            // A web-service source has no SQL text to rewrite, so the query is left untouched and
            // the caller's list comes back as is.
            if (information.IsWS)
                return parameters;
            // These legacy custom parameters are matched by their Representation text, together
            // with the given parameters, in the name-matching pass below.
            List<CustomQueryParameter> legacyCustomParameters = mapper.Helper.GetCustomQueryParameters(tableGroup);
            // The symbol may be longer than one character, so every match below compares a
            // substring of that length rather than a single char.
            string queryParameterSymbol = DBManager.GetQueryTemplate(information.Connection.DatabaseTypeName).ParameterSymbol;
            List<ParameterContainer> newParameters = new List<ParameterContainer>();
            // Tracks names already returned by the name-matching pass, so a name used twice in the
            // text is normally bound only once.
            HashSet<string> items = new HashSet<string>();
            // Index of the next positional parameter; each symbol found outside a literal consumes
            // exactly one parameter, in list order.
            int count = 0;
            // Holds the character that opened the current literal, and ' ' means no literal is
            // open.
            char currentQuote = ' ';
            bool inQuote = false;
            for (int i = 0; i < query.Length; i++)
            {
                char currentChar = query[i];

                if (currentChar.Equals('"') || currentChar.Equals('\'') || currentChar.Equals('`'))
                {
                    // Only the opening character closes a literal. For example, in 'a"b' the
                    // double quote leaves the literal open and the second single quote closes it.
                    if (currentQuote.Equals(currentChar))
                    {
                        inQuote = false;
                        currentQuote = ' ';
                    }
                    else
                    {
                        inQuote = true;
                        if (currentQuote.Equals(' '))
                            currentQuote = currentChar;
                    }
                }
                // Skipping literals keeps a symbol or name inside a string constant from being
                // replaced. The closing quote itself is not skipped, because inQuote is already
                // false when it is checked.
                if (inQuote)
                    continue;

                // The length check comes first because StringBuilder.ToString(start, length)
                // throws when the range passes the end of the text.
                if (query.Length >= (i + queryParameterSymbol.Length) && query.ToString(i, queryParameterSymbol.Length) == queryParameterSymbol)
                {
                    // If there are more symbols than parameters, the extra symbol stays in the
                    // text and the name-matching pass below runs at that position instead.
                    if (parameters.Count > count)
                    {
                        // Values that the connection writes straight into the text as literals are
                        // not returned for binding.
                        if (!DBManager.IsInsertParametersIntoquery(information.Connection, parameters[count].Value))
                            newParameters.Add(parameters[count]);

                        query.Remove(i, queryParameterSymbol.Length);
                        string parameterName = GetParameterName(information.Connection, parameters[count].Name, parameters[count].Value);
                        query.Insert(i, parameterName);
                        // The index moves to the end of the inserted text, so scanning goes on
                        // after the new name or literal.
                        i += parameterName.Length - 1;
                        count++;
                        continue;
                    }
                }
                // Replace calculated field CustomQueryParameter in case they are used in our calculated fields.
                foreach (var representation in legacyCustomParameters.Union(parameters.Cast<IParameter>()).ToList())
                {
                    // Only a parameter whose Name equals the matched Representation text gets
                    // replaced. A legacy custom parameter with no same-named parameter ends the
                    // search at this position without changing the query.
                    if (query.Length >= (i + representation.Representation.Length) && query.ToString(i, representation.Representation.Length) == representation.Representation)
                    {
                        foreach (var parameter in parameters)
                        {
                            if (parameter.Name == representation.Representation)
                            {
                                query.Remove(i, representation.Representation.Length);
                                string paramName = GetParameterName(information.Connection, parameter.Name, parameter.Value);
                                query.Insert(i, paramName);
                                i += paramName.Length;
                                if (!DBManager.IsInsertParametersIntoquery(information.Connection, parameter.Value))
                                {
                                    //Teradata and EXASOL will fail in case of duplicate parameter. Anyhow we add it into a dictionary in case required.
                                    if (!items.Contains(parameter.Name))
                                    {
                                        // The first occurrence of a name is returned for binding.
                                        // Later ones are returned only if the provider accepts
                                        // duplicate names; otherwise only the text is replaced.
                                        newParameters.Add(parameter);
                                        items.Add(parameter.Name);
                                        break;
                                    }
                                    else if (DBManager.CanAddParameterWithDublicateName(information.Connection))
                                    {
                                        newParameters.Add(parameter);
                                        items.Add(parameter.Name);
                                        break;
                                    }
                                }
                            }
                        }
                        // Once one representation has matched at this position, no other
                        // representation is tried there.
                        break;
                    }
                }
            }

            // The list holds positional matches and first name matches in text order, which is the
            // order a positional binder needs.
            return newParameters;
        }

        /// <summary>
        /// Rearrange Parameter to match information representation
        /// </summary>
        public static List<SQLParameter> RearrangeParameters(StringBuilder query, List<SQLParameter> parameters, ConnectionInformation information)
        {
            // Here the symbol comes from the external query template for the database type name,
            // not from DBManager.
            string queryParameterSymbol = new ExternalQueryTemplateLoader(information.DatabaseTypeName).ExternalQueryTemplate.ParameterSymbol;
            List<SQLParameter> newParameters = new List<SQLParameter>();
            // Only the first quote character pushed can close a literal. Another quote character
            // inside the literal is not queued.
            Queue<char> inQuoteChars = new Queue<char>();
            bool inQuote = false;
            int count = 0;
            HashSet<string> items = new HashSet<string>();
            for (int i = 0; i < query.Length; i++)
            {
                char currentChar = query[i];
                if (currentChar.Equals('"') || currentChar.Equals('\'') || currentChar.Equals('`'))
                {
                    // Only the queued opening character ends the literal. Any other quote
                    // character inside it keeps inQuote true and is not queued.
                    if (inQuoteChars.Count > 0 && inQuoteChars.Peek().Equals(currentChar))
                    {
                        inQuoteChars.Dequeue();
                        inQuote = false;
                    }
                    else
                    {
                        if (inQuoteChars.Count == 0)
                            inQuoteChars.Enqueue(currentChar);
                        inQuote = true;
                    }
                }

                if (inQuote)
                    continue;

                // This overload does not check parameters.Count, so every symbol outside a literal
                // needs a matching parameter. With fewer parameters the list indexer throws
                // ArgumentOutOfRangeException.
                if (query.Length >= (i + queryParameterSymbol.Length) && query.ToString(i, queryParameterSymbol.Length) == queryParameterSymbol)
                {
                    if (!DBManager.IsInsertParametersIntoquery(information, parameters[count].Value))
                        newParameters.Add(parameters[count]);

                    query.Remove(i, queryParameterSymbol.Length);
                    string parameterName = GetParameterName(information, parameters[count].Name, parameters[count].Value);
                    query.Insert(i, parameterName);
                    // The minus one offsets the loop's i++, so scanning resumes on the first
                    // character after the inserted name or literal.
                    i += parameterName.Length - 1;
                    count++;
                    continue;
                }

                // The index is moved to the end of the inserted text, so the replacement is not
                // scanned again.
                foreach (var parameter in parameters)
                {
                    // Names are matched directly against each parameter's Name. Unlike the other
                    // overload, legacy custom parameters are not included.
                    if (query.Length >= (i + parameter.Name.Length) && query.ToString(i, parameter.Name.Length) == parameter.Name)
                    {
                        query.Remove(i, parameter.Name.Length);
                        string paramName = GetParameterName(information, parameter.Name, parameter.Value);
                        query.Insert(i, paramName);
                        i += paramName.Length - 1;
                        if (!DBManager.IsInsertParametersIntoquery(information, parameter.Value))
                        {
                            //Teradata and EXASOL will fail in case of duplicate parameter. Anyhow we add it into a dictionary in case required.
                            if (!items.Contains(parameter.Name))
                            {
                                newParameters.Add(parameter);
                                items.Add(parameter.Name);
                                break;
                            }
                            else if (DBManager.CanAddParameterWithDublicateName(information))
                            {
                                newParameters.Add(parameter);
                                items.Add(parameter.Name);
                                break;
                            }
                        }
                        // The text is replaced whether or not the parameter was added, and then
                        // this position is finished.
                        break;
                    }
                }
            }

            return newParameters;
        }

        /// <summary>
        /// Returns the text to write where a parameter occurs. That is either a provider parameter
        /// name for binding or the value itself as a literal, depending on the connection and
        /// value.
        /// </summary>
        public static string GetParameterName(ConnectionInformation information, string queryParameter, object value)
        {
            if (!DBManager.IsInsertParametersIntoquery(information, value))
            {
                // Angle brackets and dots are removed and spaces become underscores before the
                // provider formats the name. For example, "<Start Date>" becomes "Start_Date".
                string name = DBManager.GetProvider(information).GetParamString(queryParameter.Replace("<", "").Replace(">", "")
                    .Replace(".", "").Replace(" ", "_"));
                return name;
            }
            else
            {
                object newValue = DBManager.ConvertToSQLValue(information, value);
                // Strings and DateTimes are wrapped in single quotes. A DateTime is written with
                // its default ToString text, which depends on the current culture.
                if (newValue is string || newValue is DateTime)
                    return "'" + newValue + "'";
                // Other values, such as numbers, are written unquoted using their own ToString
                // text.
                return newValue.ToString();
            }
        }

        /// <summary>
        /// Converts ParameterContainers 
        /// </summary>
        public static List<ParameterContainer> ConvertParamToContainer(List<SQLParameter> list)
        {
            return list.Select(c => new ParameterContainer(c.Name, c.Value ,TypeConversion.GetColumnTypeKind(c.Type).Value)).ToList();
        }

        /// <summary>
        /// As above, for parameters of the newer SQL layer.
        /// </summary>
        public static List<ParameterContainer> ConvertParamToContainer(List<DBCore.SqlLayer.SqlParam> list)
        {
            return list.Select(c => new ParameterContainer(c.Name, c.Value, TypeConversion.GetColumnTypeKind(c.Type).Value)).ToList();
        }

        /// <summary>
        /// convert ParameterContainers from sql strings
        /// </summary>
        public static List<SQLParameter> ConvertParamFromContainer(List<ParameterContainer> list)
        {
            List<SQLParameter> result = new List<SQLParameter>();
            foreach (ParameterContainer item in list)
            {
                // The reverse of ConvertParamToContainer: name and value are kept, and the column
                // type kind is mapped back to a DbType.
                result.Add(new SQLParameter(item.Name, item.Value, TypeConversion.ConvertToDbType(item.Type)));
            }
            return result;
        }

        /// <summary>
        /// Get DateTime Format and conver to integer representation in using Microsoft Orderring
        /// </summary>
        public static int ConvertDateTimeFormatToInt(string format)
        {
            // Lookup is exact and case-sensitive. For example, "YYYY-MM-DD HH24:MI:SS" gives 120,
            // but the same pattern in lower case gives -1.
            if (Formats.ContainsKey(format))
                return Formats[format];
            else
                return -1;
        }

        /// <summary>
        /// Get DateTime Format and conver to MySQL style using Microsoft Orderring
        /// </summary>
        public static string ConvertDateTimeFormatToMySQLString(string format)
        {
            // A pattern that is not in the table comes back unchanged, so the caller gets the
            // original text rather than an error.
            if (MySQLFormats.ContainsKey(format))
                return MySQLFormats[format];
            else
                return format;
        }

        /// <summary>
        /// Builds the "&lt;name&gt;" placeholder form that AddFiltersToQuery searches for. For
        /// example, "Region" becomes "&lt;Region&gt;". A null or empty name throws.
        /// </summary>
        public static string GetParameterName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            return string.Format("<{0}>", name);
        }

        /// <summary>
        /// Runs once, before the first use of any member of this class. Dictionary.Add throws on a
        /// repeated key, so each pattern may appear only once in each table.
        /// </summary>
        static QueryUtils()
        {
            // In most YY/YYYY pairs, the four-digit-year form's code is the two-digit form's code
            // plus 100; for example, DD/MM/YY is 3 and DD/MM/YYYY is 103.
            Formats.Add("MON DD YY HH12:MI AM", 0);
            Formats.Add("MON DD YYYY HH12:MI AM", 100);
            Formats.Add("MM/DD/YY", 1);
            Formats.Add("MM/DD/YYYY", 101);
            Formats.Add("YY.MM.DD", 2);
            Formats.Add("YYYY.MM.DD", 102);
            Formats.Add("DD/MM/YY", 3);
            Formats.Add("DD/MM/YYYY", 103);
            Formats.Add("DD.MM.YY", 4);
            Formats.Add("DD.MM.YYYY", 104);
            Formats.Add("DD-MM-YY", 5);
            Formats.Add("DD-MM-YYYY", 105);
            Formats.Add("DD MON YY", 6);
            Formats.Add("DD MON YYYY", 106);
            Formats.Add("MON DD, YY", 7);
            Formats.Add("MON DD, YYYY", 107);
            Formats.Add("HH24:MI:SS", 8);
            Formats.Add("MON DD YY HH12:MI:SS:mmm AM", 9);
            Formats.Add("MON DD YYYY HH12:MI:SS:mmm AM", 109);
            Formats.Add("MM-DD-YY", 10);
            Formats.Add("MM-DD-YYYY", 110);
            Formats.Add("YY/MM/DD", 11);
            Formats.Add("YYYY/MM/DD", 111);
            Formats.Add("YYMMDD", 12);
            Formats.Add("YYYYMMDD", 112);
            Formats.Add("DD MON YY HH24:MI:SS:mmm", 13);
            Formats.Add("DD MON YYYY HH24:MI:SS:mmm", 113);
            Formats.Add("HH24:MI:SS:mmm", 14);
            Formats.Add("YY-MM-DD HH24:MI:SS", 20);
            Formats.Add("YYYY-MM-DD HH24:MI:SS", 120);
            Formats.Add("YY-MM-DD HH24:MI:SS.mmm", 21);
            Formats.Add("YYYY-MM-DD HH24:MI:SS.mmm", 121);
            Formats.Add("DD MON YYYY HH12:MI:SS:mmm AM", 130);
            Formats.Add("DD/MM/YY HH12:MI:SS:mmm AM", 131);

            // Mysql formats
            MySQLFormats.Add("MON DD YY HH12:MI AM", "%M %d %y %h:%i %p");
            // Two-digit years map to %y and four-digit years to %Y, and HH24:MI:SS maps to %T.
            MySQLFormats.Add("MON DD YYYY HH12:MI AM", "%M %d %Y %h:%i %p");
            MySQLFormats.Add("MM/DD/YY", "%m/%d/%y");
            MySQLFormats.Add("MM/DD/YYYY", "%m/%d/%Y");
            MySQLFormats.Add("YY.MM.DD", "%y.%m.%d");
            MySQLFormats.Add("YYYY.MM.DD", "%Y.%m.%d");
            MySQLFormats.Add("DD/MM/YY", "%d/%m/%y");
            MySQLFormats.Add("DD/MM/YYYY", "%d/%m/%Y");
            MySQLFormats.Add("DD.MM.YY", "%d.%m.%y");
            MySQLFormats.Add("DD.MM.YYYY", "%d.%m.%Y");
            MySQLFormats.Add("DD-MM-YY", "%d-%m-%y");
            MySQLFormats.Add("DD-MM-YYYY", "%d-%m-%Y");
            MySQLFormats.Add("DD MON YY", "%d %M %y");
            MySQLFormats.Add("DD MON YYYY", "%d %M %Y");
            MySQLFormats.Add("MON DD, YY", "%M %d %y");
            MySQLFormats.Add("MON DD, YYYY", "%M %d %Y");
            MySQLFormats.Add("HH24:MI:SS", "%T");
            MySQLFormats.Add("MON DD YY HH12:MI:SS:mmm AM", "%M %d %y %h:%i:%s:%f %p");
            MySQLFormats.Add("MON DD YYYY HH12:MI:SS:mmm AM", "%M %d %Y %h:%i:%s:%f %p");
            MySQLFormats.Add("MM-DD-YY", "%m-%d-%y");
            MySQLFormats.Add("MM-DD-YYYY", "%m-%d-%Y");
            MySQLFormats.Add("YY/MM/DD", "%y/%m/%d");
            MySQLFormats.Add("YYYY/MM/DD", "%Y/%m/%d");
            MySQLFormats.Add("YYMMDD", "%y%m%d");
            MySQLFormats.Add("YYYYMMDD", "%Y%m%d");
            MySQLFormats.Add("DD MON YY HH24:MI:SS:mmm", "%d %M %y %T:%f");
            MySQLFormats.Add("DD MON YYYY HH24:MI:SS:mmm", "%d %M %Y %T:%f");
            MySQLFormats.Add("HH24:MI:SS:mmm", "%T:%f");
            MySQLFormats.Add("YY-MM-DD HH24:MI:SS", "%y-%m-%d %T");
            MySQLFormats.Add("YYYY-MM-DD HH24:MI:SS", "%Y-%m-%d %T");
            MySQLFormats.Add("YY-MM-DD HH24:MI:SS.mmm", "%y-%m-%d %T.%f");
            MySQLFormats.Add("YYYY-MM-DD HH24:MI:SS.mmm", "%Y-%m-%d %T.%f");
            MySQLFormats.Add("DD MON YYYY HH12:MI:SS:mmm AM", "%d %M %Y %h:%i:%s:%f %p");
            MySQLFormats.Add("DD/MM/YY HH12:MI:SS:mmm AM", "%d/%m/%y %h:%i:%s:%f %p");
        }

        /// <summary>
        /// The database server's current date and time (CURRENT_TIMESTAMP) as a value of a
        /// query.
        /// </summary>
        public static IxbeDor.Insight.DBCore.SqlLayer.ISqlExpression GetCurrentTimeFunction()
        {
            // The text is emitted as-is, so the database evaluates it at execution time, using the
            // server's clock.
            return new IxbeDor.Insight.DBCore.SqlLayer.SqlDirectExpression("CURRENT_TIMESTAMP");
        }

        /// <summary>
        /// "Now minus seconds" (this machine's clock) as a parameter of a query.
        /// </summary>
        public static IxbeDor.Insight.DBCore.SqlLayer.ISqlExpression SQlTimeMinusSeconds(int seconds)
        {
            // The value is computed once, when this is called, from the local clock, and is sent
            // as a bound DateTime. For example, 60 gives one minute before now.
            return new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(DbType.DateTime, DateTime.Now.AddSeconds(-seconds));
        }

        /// <summary>
        /// Runs a query text whose parameters RearrangeParameters named (on the given connection,
        /// opened by the caller); the rows are read into memory.
        /// </summary>
        public static IDataReader ExecuteReader(IDbConnection connection, ConnectionInformation information, string query, List<ParameterContainer> parameters)
        {
            // Parameters go through ToSqlParams, so their names match the names GetParameterName
            // wrote into the query text.
            return IxbeDor.Insight.DataBaseManager.SqlDirectQueryExecutor.ExecuteReader(information, query, connection, null, ToSqlParams(parameters));
        }

        public static int ExecuteNonQuery(IDbConnection connection, ConnectionInformation information, string query, List<ParameterContainer> parameters)
        {
            // Uses the same connection and parameter path as ExecuteReader and returns the
            // executor's integer result.
            return IxbeDor.Insight.DataBaseManager.SqlDirectQueryExecutor.ExecuteNonQuery(information, query, connection, null, ToSqlParams(parameters));
        }

        /// <summary>
        /// The parameters bound under the names GetParameterName wrote into the query.
        /// </summary>
        private static List<IxbeDor.Insight.DBCore.SqlLayer.SqlParam> ToSqlParams(IEnumerable<ParameterContainer> parameters)
        {
            // A null list gives no parameters. Names are stripped exactly as GetParameterName does
            // before it calls the provider, so "<Start Date>" binds as "Start_Date".
            return (parameters ?? Enumerable.Empty<ParameterContainer>())
                .Select(p => new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(p.Name.Replace("<", "").Replace(">", "").Replace(".", "").Replace(" ", "_"), p.Value, TypeConversion.ConvertToDbType(p.Type)))
                .ToList();
        }

        /// <summary>
        /// Puts the data-load filters into the query: each &lt;FilterName&gt; in the text becomes the
        /// filter's condition text (its values, space-separated), as given on the command line
        /// ("/filter1=AND Country='USA'") or by the job. Returns the text to show in logs and test
        /// results, where a password filter's values read *** when hideSecrets is set. A web
        /// service source has no query text: nothing changes.
        /// </summary>
        public static string AddFiltersToQuery(DataSource information, ref string query, List<DataLoad.DataLoadFilter> filters, bool hideSecrets)
        {
            // A null query or filter list leaves everything unchanged. A null source does not stop
            // substitution; only a web-service source does.
            if (query == null || filters == null || (information != null && information.IsWS))
            {
                return query;
            }

            // The display copy receives the same replacements as the real query and differs only
            // where a password filter is masked.
            string shown = query;
            foreach (DataLoad.DataLoadFilter filter in filters)
            {
                // Filters without a name are skipped, because GetParameterName would throw on
                // them.
                if (string.IsNullOrEmpty(filter.FilterName))
                {
                    continue;
                }

                string placeholder = GetParameterName(filter.FilterName);
                // For example, the values "AND" and "Country='USA'" give "AND Country='USA'",
                // which replaces "<filter1>".
                string condition = string.Join(" ", filter.FilterValues);
                // String.Replace changes every occurrence and leaves the text unchanged when the
                // placeholder is absent. A placeholder inside an earlier filter's condition is
                // also replaced by a later filter.
                query = query.Replace(placeholder, condition);
                // Only the exact filter name "UserProperties::Password" is masked, and only in the
                // returned display text.
                shown = shown.Replace(placeholder, hideSecrets && filter.FilterName == "UserProperties::Password" ? "***" : condition);
            }

            // The caller gets the real text through the ref argument and the possibly masked text
            // as the return value.
            return shown;
        }
    }
}
