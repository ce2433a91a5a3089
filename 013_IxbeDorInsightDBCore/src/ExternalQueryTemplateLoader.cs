/*
 * Reads QueryTemplates.xml from the assembly folder and fills one ExternalQueryTemplate with the
 * SQL syntax pieces and function mappings for the DBMS named in the constructor. All loading
 * happens inside the constructor. LoadTemplates opens the file, ReadFunctionDefinitions reads the
 * shared function catalogue, and ReadDBMSTemplate walks the DBMSTemplate elements and hands each
 * chosen one to ReadTemplate. ReadTemplate reads the scalar symbol elements through
 * ReadTemplateElement and the per-DBMS Functions block through ReadFunctions, which only annotates
 * functions already in the catalogue. The XML order is therefore fixed: the optional
 * FunctionDefinition section must precede the DBMSTemplate elements, and every reader shares one
 * forward-only XmlReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using IxbeDor.Insight.ApplicationResources;
using log4net;

namespace IxbeDor.Insight.DBCore
{
    [Serializable]
    public class ExternalQueryTemplateLoader
    {
        #region Consts

        private const string TypeAttribute = "type";
        private const string ParamsAttribute = "params";
        private const string NameAttribute = "name";
        private const string LocalAnalogAttribute = "localAnalog";
        private const string DefaultDBTemplateName = "Default DBMS Template";
        /// <summary>
        /// Passing this as the DBMS name makes every DBMSTemplate match, so the values and function
        /// mappings of each one are merged into the single result.
        /// </summary>
        public const string AllFunctions = "AllFunctions";

        public const string QueryTemplatesFileName = "QueryTemplates.xml";

        //Query templates file elements
        private const string QueryTemplatesElement = "QueryTemplates";
        private const string DBTemplateElement = "DBMSTemplate";

        private const string DelimeterElement = "Delimiter";
        private const string ParameterElement = "Parameter";
        private const string FieldNameElement = "FieldTemplate";
        private const string TableNameElement = "TableTemplate";
        private const string TableSchemaNameElement = "TableWithSchemaTemplate";
        private const string CreateFieldTemplate = "CreateFieldTemplate";
        private const string StartCommentElement = "StartComment";
        private const string EndCommentElement = "EndComment";
        private const string DateTimeFieldElement = "DateTimeFieldTemplate";
        private const string AliasTemplateElement = "AliasTemplate";
        private const string DeleteTemplateElement = "DeleteTemplate";
        private const string DateTimeFormattingStringElement = "DateTimeFormattingString";

        private const string FunctionDefinitionElement = "FunctionDefinition";
        private const string FunctionsElement = "Functions";
        private const string FunctionElement = "Function";
        private const string DescriptionAttribute = "description";
        private const string ArgumentsAttribute = "arguments";
        private const string RepresentationAttribute = "representation";
        private const string UseCommentAttribute = "useComments";
        private const string HasNULLAttribute = "hasNULL";
        private const string HideAttribute = "hide";
        private const string CategoryAttribute = "category";

        #endregion

        #region Private Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExternalQueryTemplateLoader));
        private readonly string _dbmsName = "Default";
        /// <summary>
        /// The one result object. Every matching DBMSTemplate writes into it, so a value set by a
        /// later template in the file replaces the earlier one.
        /// </summary>
        private readonly ExternalQueryTemplate _externalQueryTemplate = new ExternalQueryTemplate();

        #endregion

        #region Constructors

        /// <summary>
        /// The file is read here and now, so construction throws QueryTemplatesNotFoundException
        /// when the file is missing or cannot be read as expected.
        /// </summary>
        public ExternalQueryTemplateLoader(string dbmsName)
        {
            _dbmsName = dbmsName;
            LoadTemplates();
        }

        #endregion

        #region Public Properties

        public ExternalQueryTemplate ExternalQueryTemplate
        {
            get { return _externalQueryTemplate; }
        }

        public string DBMSName
        {
            get { return _dbmsName; }
        }

        #endregion

        #region Private Methods

        private void LoadTemplates()
        {
            string path = Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), QueryTemplatesFileName);

            // This check sits outside the try block, so the missing-file case throws without an
            // inner exception.
            if (!File.Exists(path))
            {
                throw new QueryTemplatesNotFoundException(path);
            }

            try
            {
                using (FileStream fileStream = new FileStream(path,
                                                               FileMode.Open,
                                                               FileAccess.Read,
                                                               FileShare.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();

                    // Dropping comments and whitespace lets the Name checks below see the next
                    // element directly rather than a comment or whitespace node.
                    settings.IgnoreComments = true;
                    settings.IgnoreWhitespace = true;

                    using (XmlReader reader = XmlReader.Create(fileStream, settings))
                    {
                        // MoveToContent skips the XML declaration so ReadStartElement lands on the
                        // root; a root with another name throws.
                        reader.MoveToContent();
                        reader.ReadStartElement(QueryTemplatesElement);

                        // The order matters. Function definitions must be read before the
                        // templates, because ReadFunctions only updates names already in the
                        // catalogue.
                        ReadFunctionDefinitions(reader);
                        ReadDBMSTemplate(reader);

                        reader.ReadEndElement();
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while reading is reported as the same exception type with the cause
                // attached. Examples are malformed XML, a bad enum or boolean value, or a
                // duplicate function name.
                throw new QueryTemplatesNotFoundException(path, exc);
            }
        }

        private void ReadFunctionDefinitions(XmlReader reader)
        {
            // The FunctionDefinition section is optional; when the next element has another name,
            // nothing is consumed.
            reader.MoveToContent();

            if (reader.Name == FunctionDefinitionElement)
            {
                reader.ReadStartElement(FunctionDefinitionElement);
                reader.MoveToContent();

                while (reader.Name == FunctionElement)
                {
                    // Each Function is read entirely from its attributes and is expected to be an
                    // empty element.
                    SQLFunctionDefinition functionDefinition = new SQLFunctionDefinition(reader.GetAttribute(NameAttribute),
                                                                                         reader.GetAttribute(DescriptionAttribute));

                    string arguments = reader.GetAttribute(ArgumentsAttribute);
                    if (!string.IsNullOrEmpty(arguments))
                    {
                        // Arguments are split on commas without trimming, so "a, b" yields "a" and
                        // " b".
                        functionDefinition.Arguments.AddRange(arguments.Split(','));
                    }

                    string hide = reader.GetAttribute(HideAttribute);
                    if (!string.IsNullOrEmpty(hide))
                    {
                        // bool.Parse accepts only true or false, ignoring case and surrounding
                        // whitespace, and throws on anything else.
                        functionDefinition.Hide = bool.Parse(hide);
                    }

                    string category = reader.GetAttribute(CategoryAttribute);
                    if (!string.IsNullOrEmpty(category))
                    {
                        functionDefinition.FunctionCategory = category;
                    }

                    string type = reader.GetAttribute(TypeAttribute);
                    if (!string.IsNullOrEmpty(type))
                    {
                        // The enum name is matched ignoring case; an unknown name throws.
                        functionDefinition.FunctionType = (EFunctionType)Enum.Parse(typeof(EFunctionType), type, true);
                    }
                    // A missing attribute leaves the default in place. Convert.ToBoolean throws on
                    // text other than true or false.
                    if (reader.MoveToAttribute(ParamsAttribute))
                    {
                        functionDefinition.Params = Convert.ToBoolean(reader.GetAttribute(ParamsAttribute));
                    }

                    if(reader.MoveToAttribute(LocalAnalogAttribute))
                    {
                        functionDefinition.LocalAnalog = reader.GetAttribute(LocalAnalogAttribute);
                    }

                    // Entries are keyed by name. A repeated or missing name makes Dictionary.Add
                    // throw, which aborts loading.
                    _externalQueryTemplate.FunctionDefinitions.Add(functionDefinition.Name, functionDefinition);

                    // ReadStartElement first moves back from the attribute node left by
                    // MoveToAttribute to the owning element, then steps past the empty Function
                    // element.
                    reader.ReadStartElement(FunctionElement);
                    reader.MoveToContent();
                }

                // Consumes the closing FunctionDefinition tag.
                reader.ReadEndElement();
            }
        }

        private void ReadDBMSTemplate(XmlReader reader)
        {
            reader.MoveToContent();

            // Templates are handled in file order. The loop ends at the first node that is not a
            // DBMSTemplate, normally the root end tag.
            while (reader.Name == DBTemplateElement)
            {
                // The name is compared only outside AllFunctions mode; there, a template without a
                // name attribute throws.
                string dbmsName = reader.GetAttribute(NameAttribute);

                // A template is used when the loader reads all templates, when its name matches
                // the requested DBMS ignoring case, or when it is the default template. For
                // example, with dbmsName "Oracle" both the default and the Oracle templates apply,
                // and whichever comes later in the file wins for each value it sets.
                if (_dbmsName == AllFunctions || dbmsName.Equals(_dbmsName, StringComparison.OrdinalIgnoreCase) ||
                    dbmsName.Equals(DefaultDBTemplateName, StringComparison.OrdinalIgnoreCase))
                {
                    // Attributes must be read before ReadStartElement moves past the start tag.
                    if (reader.MoveToAttribute(UseCommentAttribute))
                    {
                        _externalQueryTemplate.UseComments = Convert.ToBoolean(reader.GetAttribute(UseCommentAttribute));
                    }
                    if (reader.MoveToAttribute(HasNULLAttribute))
                    {
                        _externalQueryTemplate.HasNULL = Convert.ToBoolean(reader.GetAttribute(HasNULLAttribute));
                    }

                    reader.ReadStartElement(DBTemplateElement);
                    reader.MoveToContent();

                    ReadTemplate(reader, _externalQueryTemplate, dbmsName);

                    // This expects ReadTemplate to stop on the template's end tag. If ReadTemplate
                    // stopped at an unrecognised element, this call throws and loading fails.
                    reader.ReadEndElement();
                }
                else
                {
                    // Skip consumes the whole non-matching template, children included, and leaves
                    // the reader on the next sibling.
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Reads the children of one template up to its end tag and assigns each recognised element
        /// to the matching property.
        /// </summary>
        private static void ReadTemplate(XmlReader reader, 
                                         ExternalQueryTemplate externalQueryTemplate, 
                                         string dbmsName)
        {
            reader.MoveToContent();
            bool elementWasFound = false;

            // The loop ends at this template's end tag, or on reaching an element named
            // DBMSTemplate.
            while (reader.Name != DBTemplateElement && 
                !(reader.NodeType == XmlNodeType.EndElement))
            {
                // Each pass tries every element name in the fixed order below, so elements placed
                // in that same order are all consumed in one pass. For example, Delimiter followed
                // by Parameter takes one pass, while Parameter followed by Delimiter takes two.
                elementWasFound = false;

                string elementValue = ReadTemplateElement(reader, DelimeterElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.DelimiterSymbol = elementValue;
                }

                elementValue = ReadTemplateElement(reader, ParameterElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.ParameterSymbol = elementValue;
                }

                elementValue = ReadTemplateElement(reader, StartCommentElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.StartCommentSymbol = elementValue;
                }

                elementValue = ReadTemplateElement(reader, EndCommentElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.EndCommentSymbol = elementValue;
                }

                elementValue = ReadTemplateElement(reader, DateTimeFieldElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.DateTimeFieldTemplate = elementValue;
                }

                elementValue = ReadTemplateElement (reader, AliasTemplateElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.AliasTemplate = elementValue;
                }

                elementValue = ReadTemplateElement(reader, DeleteTemplateElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.DeleteTemplate = elementValue;
                }

                elementValue = ReadTemplateElement(reader, FieldNameElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.FieldTemplate = elementValue;
                }

                elementValue = ReadTemplateElement(reader, TableNameElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.TableTemplate = elementValue;
                }

                elementValue = ReadTemplateElement(reader, TableSchemaNameElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.TableSchemaTemplate = elementValue;
                }

                elementValue = ReadTemplateElement(reader, CreateFieldTemplate);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.CreateFieldTemplate = elementValue;
                }

                elementValue = ReadTemplateElement(reader, DateTimeFormattingStringElement);
                if (elementValue != null)
                {
                    elementWasFound = true;
                    externalQueryTemplate.DateTimeFormattingString = elementValue;
                }

                if(ReadFunctions(reader, externalQueryTemplate, dbmsName))
                {
                    elementWasFound = true;
                }

                // No recognised element is at the reader's position. The error is logged and
                // reading of this template stops, with the reader left on that element.
                if (!elementWasFound)
                {
                    _logger.Error(string.Format("{0} has incorrect format.", QueryTemplatesFileName));
                    return;
                }

                reader.MoveToContent();
            }
        }

        /// <summary>
        /// Handles an optional Functions block. It returns true only if a block was consumed, which
        /// ReadTemplate counts as progress.
        /// </summary>
        private static bool ReadFunctions(XmlReader reader, ExternalQueryTemplate externalQueryTemplate, string dbmsName)
        {
            if (reader.Name == FunctionsElement)
            {
                reader.ReadStartElement(FunctionsElement);
                reader.MoveToContent();

                while (reader.Name == FunctionElement)
                {
                    string functionName = reader.GetAttribute(NameAttribute);

                    // Mappings for functions not declared in the FunctionDefinition section are
                    // skipped. For a declared function the representation is overwritten, so in
                    // AllFunctions mode the text from the last template remains, while the name of
                    // each template is appended to DbmsNames.
                    if(!string.IsNullOrEmpty(functionName) && externalQueryTemplate.FunctionDefinitions.ContainsKey(functionName))
                    {
                        externalQueryTemplate.FunctionDefinitions[functionName].Representation = reader.GetAttribute(RepresentationAttribute);
                        externalQueryTemplate.FunctionDefinitions[functionName].DbmsNames.Add(dbmsName);
                    }
                    
                    reader.ReadStartElement(FunctionElement);
                    reader.MoveToContent();
                }

                reader.ReadEndElement();
                reader.MoveToContent();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the text of the element named elementName when the reader is on it; otherwise it
        /// returns null without moving. The element must hold a single text node: the start tag,
        /// the text and the end tag are consumed in turn, leaving the reader on the next node.
        /// </summary>
        private static string ReadTemplateElement(XmlReader reader, string elementName)
        {
            string elementValue = null;

            if (reader.Name == elementName)
            {
                reader.ReadStartElement(elementName);

                if (reader.HasValue)
                {
                    elementValue = reader.Value;
                }

                // Steps from the text node to the end tag, which ReadEndElement then consumes.
                reader.Read();
                reader.ReadEndElement();
            }

            return elementValue;
        }

        #endregion
    }
}
