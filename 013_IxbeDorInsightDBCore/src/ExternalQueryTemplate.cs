using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace IxbeDor.Insight.DBCore
{

	/// <summary>
	/// A class that contains all information needed to format sql query and parse incoming dates of the 
	/// database in which the query should be run.
	/// 
	/// Question Mark Notation
	///  <symbol>    - keyword that will be replaced by values provided in ExernalQueryTemplateValue class
	///  '<symbol>'  - static value of the symbol to be written as is, not going to be treated as keyword
	///  'NULL' key   - class field _hasNULL controls how this will be treated in the query. This constant is valid
	///                 and should be treated as now for our databases. For ODBC databases that currently do not 
	///                 treat 'nulls' correctly we add this class field.
	/// </summary>
  [Serializable]
  [DataContract]
  public class ExternalQueryTemplate
	{
		#region Fields
		// the key is that template can have protected (with ') text inside as delimiter between Alias and Field values. So we need to 
		// replace delimiter with empty string and leave the rest protected substring as is
		private string _dbmsName;
		public static readonly string NullDBRepresentation = "NULL";
		public static readonly string AlternativeNullDBRepresentation = "<NULL>";
        private bool _useComments = true;
		private bool _hasNULL = true;
		/// <summary>
		/// The quoted '.' is emitted literally between the alias and the field. With alias "t" and
		/// field "id" this template yields "t.id".
		/// </summary>
		private string _fieldTemplate = "{ALIAS}" + "'.'" + "{FIELD_NAME}";
        private string _tableTemplate = "{TABLE_NAME}";
        private string _tableSchemaTemplate = "{SCHEMA_NAME}" + "'.'" + "{TABLE_NAME}";
        private string _delimiterSymbol = "";
        private string _parameterSymbol = "?";
        private string _startCommentSymbol = "--";
        private string _endCommentSymbol = Environment.NewLine;
        private string _dateTimeFieldTemplate = "{PARAMETER}";
        private string _aliasTemplate = "{ALIAS}";
        private string _createFieldTemplate = "{FIELD_NAME}";
        /// <summary>
        /// With table "Orders" this default yields "DELETE FROM Orders". The quotes keep the
        /// literal text, and its trailing space, from being dropped.
        /// </summary>
        private string _deleteTemplate = "'DELETE FROM '" + "{TABLE_NAME}";
        private string _dateTimeFormattingString = @"'{_MONTH_:00}/{_DAY_:00}/{_YEAR_:0000} {_HOUR_:00}:{_MINUTE_:00}:{_SECOND_:00}.{_MILLISECOND_:000}'";
        // any sql function that we can identify via this mechanizm.
		private readonly Dictionary<string, SQLFunctionDefinition> _functionDefinitions = new Dictionary<string, SQLFunctionDefinition>();
        private const char QuotedSymbol = '\'';
		#endregion
		#region Constructors

		public ExternalQueryTemplate()
		{
		}

		public ExternalQueryTemplate(string dbmsName)
		{
			_dbmsName = dbmsName;
		}
		#endregion

		#region Properties

		[DataMember]
		public string DbmsName
		{
			get => _dbmsName;
			set => _dbmsName = value;
		}

		[DataMember]
		public string FieldTemplate
		{
			get => _fieldTemplate;
			set => _fieldTemplate = value;
		}

		[DataMember]
		public string DateTimeFieldTemplate
		{
			get => _dateTimeFieldTemplate;
			set => _dateTimeFieldTemplate = value;
		}

		[DataMember]
		public string AliasTemplate
		{
			get => _aliasTemplate;
			set => _aliasTemplate = value;
		}

		[DataMember]
		public string TableTemplate
		{
			get => _tableTemplate;
			set => _tableTemplate = value;
		}

        [DataMember]
        public string TableSchemaTemplate
        {
            get => _tableSchemaTemplate;
            set => _tableSchemaTemplate = value;
        }

		[DataMember]
		public string CreateFieldTemplate
		{
			get => _createFieldTemplate;
			set => _createFieldTemplate = value;
		}

		[DataMember]
		public string DeleteTemplate
		{
			get => _deleteTemplate;
			set => _deleteTemplate = value;
		}

		[DataMember]
		public string DelimiterSymbol
		{
			[System.Diagnostics.DebuggerStepThrough]
			get => _delimiterSymbol ?? string.Empty;
			set => _delimiterSymbol = value;
		}

		[DataMember]
		public string ParameterSymbol
		{
			get => _parameterSymbol;
			set => _parameterSymbol = value;
		}

		[DataMember]
		public bool UseComments
		{
			get => _useComments;
			set => _useComments = value;
		}

		[DataMember]
		public bool HasNULL
		{
			get => _hasNULL;
			set => _hasNULL = value;
		}

		[DataMember]
		public string StartCommentSymbol
		{
			get => _startCommentSymbol;
			set => _startCommentSymbol = value;
		}

		[DataMember]
		public string EndCommentSymbol
		{
			get => _endCommentSymbol;
			set => _endCommentSymbol = value;
		}
		/// <summary>
		/// When HasNULL is false, NULL is written as the quoted string literal '&lt;NULL&gt;'
		/// rather than the NULL keyword.
		/// </summary>
		/// <summary>
		/// Functions declared in the templates file, by name.
		/// </summary>
		public Dictionary<string, SQLFunctionDefinition> FunctionDefinitions => _functionDefinitions;

		public string NullRepresentation => _hasNULL ? NullDBRepresentation : $@"'{AlternativeNullDBRepresentation}'";

	    [DataMember]
	    public string DateTimeFormattingString
	    {
		    get => _dateTimeFormattingString;
		    set => _dateTimeFormattingString = value;
	    }
		#endregion

		/// <summary>
		/// DELIMITER and PARAMETER take the raw fields, not the properties, so a null delimiter set
		/// by the setter is substituted as-is rather than as an empty string.
		/// </summary>
		private Dictionary<string, string> GetKeyWords(ExternalQueryTemplateValue externalQueryTemplateValue)
		{
			return new Dictionary<string, string>
			{
				{"{ALIAS}", externalQueryTemplateValue.Alias},
				{"{DELIMITER}", _delimiterSymbol},
				{"{FIELD_NAME}", externalQueryTemplateValue.Field},
				{"{PARAMETER}", _parameterSymbol},
				{"{TABLE_NAME}", externalQueryTemplateValue.Table},
				{"{SCHEMA_NAME}", externalQueryTemplateValue.Schema}
			};
		}

		/// <summary>
		/// This is a two-pass formatter. The first pass keeps keywords and quoted literals, and
		/// every other character outside quotes is dropped. The second pass substitutes the keyword
		/// values.
		/// </summary>
		private string GetFormattedValue(string template, ExternalQueryTemplateValue externalQueryTemplateValue)
		{
			var keyWords = GetKeyWords(externalQueryTemplateValue);

		  var result = new StringBuilder();
		  var quotedSymbolPosition = -1;
			for (var i = 0; i < template.Length; i++)
			{
				var replaced = false;
				//first of all lets see if we have key word
				foreach (var keyWord in keyWords.Keys)
					if (template.Length >= i + keyWord.Length && quotedSymbolPosition == -1
					                                          //static values are all 
					                                          //treated as these values are
					                                          //and not the keywords.
					                                          )
					{
						var nextWord = template.Substring(i, keyWord.Length);
						if (keyWord == nextWord)
						{
							result.Append(nextWord);
							// The index jumps to the keyword's last character, and the loop
							// increment then moves past it.
							i += nextWord.Length - 1;
							replaced = true;
							break;
						}
					}
				// if not we see if we are inside or exiting a quote and parse the 
				// results accordingly.
				if (!replaced && template[i] == QuotedSymbol)
				{
					if (quotedSymbolPosition == -1)
						quotedSymbolPosition = i;
					else
					{
						var newVal = template.Substring(quotedSymbolPosition + 1, i - quotedSymbolPosition - 1);
						// Two adjacent quotes ('') emit a single quote character. Any other
						// literal is emitted without its surrounding quotes.
						if (newVal == string.Empty)
							result.Append(QuotedSymbol);
						else
							result.Append(newVal);

						quotedSymbolPosition = -1;
					}
				}
			}
			// Substitution runs on the assembled text. A quoted literal that spells a keyword,
			// such as '{ALIAS}', is therefore replaced too, as are keyword strings appearing
			// inside the substituted values if they come later in the dictionary order.
			foreach (var keyWord in keyWords.Keys)
				result.Replace(keyWord, keyWords[keyWord]);

			return result.ToString();
		}

		public string GetFormattedDateTimeField(ExternalQueryTemplateValue externalQueryTemplateValue)
		{
	    // The default template "{PARAMETER}" yields the parameter symbol, "?" unless changed.
	    return GetFormattedValue(_dateTimeFieldTemplate, externalQueryTemplateValue);
		}

		public string GetFormattedTableName(ExternalQueryTemplateValue externalQueryTemplateValue)
		{
      // A schema-qualified value uses the schema template. With the defaults, schema "dbo" and
      // table "Orders" give "dbo.Orders".
      if (externalQueryTemplateValue.HasSchema) return GetFormattedValue(_tableSchemaTemplate, externalQueryTemplateValue);  
      return GetFormattedValue(_tableTemplate, externalQueryTemplateValue);
		}

		public string GetFormattedFieldName(ExternalQueryTemplateValue externalQueryTemplateValue)
		{
			return GetFormattedValue(_fieldTemplate, externalQueryTemplateValue);
		}

		public string GetFormattedAliasName(ExternalQueryTemplateValue externalQueryTemplateValue)
		{
			return GetFormattedValue(_aliasTemplate, externalQueryTemplateValue);
		}

		public string GetFormattedCreateFieldName(ExternalQueryTemplateValue externalQueryTemplateValue)
		{
			return GetFormattedValue(_createFieldTemplate, externalQueryTemplateValue);
		}

		public string GetFormattedDelete(ExternalQueryTemplateValue externalQueryTemplateValue)
		{

			return GetFormattedValue(_deleteTemplate, externalQueryTemplateValue);
		}

		public string GetFormattedComment(string comment)
		{
			// With comments disabled, only a line break is returned, so callers still get a line
			// break in place of each comment.
			return _useComments ? $@"{_startCommentSymbol} {comment} {_endCommentSymbol}" : Environment.NewLine;
		}
        public override string ToString()
        {
            return $"DelimiterSymbol: {_delimiterSymbol}{Environment.NewLine}" +
                $"ParameterSymbol: {_parameterSymbol}{Environment.NewLine}" +
                $"StartCommentSymbol: {_startCommentSymbol}{Environment.NewLine}" +
                $"EndCommentSymbol: {_endCommentSymbol}{Environment.NewLine}" +
                $"FieldTemplate: {_fieldTemplate}{Environment.NewLine}" +
                $"TableTemplate: {_tableTemplate}{Environment.NewLine}" +
                $"DateTimeFieldTemplate: {_dateTimeFieldTemplate}{Environment.NewLine}" +
                $"TableSchemaTemplate: {_tableSchemaTemplate}{Environment.NewLine}";
        }
	}
}
