/*
 * Stores an R function document: the model reference, the variable names for model, input and
 * output, typed data and value argument lists, and the script text. The name setters go through
 * GetValidVariableNameOrThrow, the output and collection setters reject null, and the string
 * getters return an empty string in place of null. The builder and XML category come from the
 * DocumentSerialization attribute, which also marks the document with CanSaveData false.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract(IsReference = true)]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = nameof(RFunction),DocumentBuilder =typeof(RFunctionBuilder), DocumentType=EDocumentType.Data, CanSaveData = false)]
    public sealed class RFunction:RepositoryDocument
    {
        /// <summary>
        /// Internal, unlike the output constants, so other types in the assembly can reuse these
        /// labels and defaults.
        /// </summary>
        internal const string ModelVariableNameDisplayName = "Model variable name";
        internal const string ModelVariableNameDefaultValue = "Model";

        internal const string InputDataVariableNameDisplayName = "Input data variable name";
        internal const string InputDataVariableNameDefaultValue = "InputData";

        private const string OutputDataVariableNameDisplayName = "Output data variable name";
        private const string OutputDataVariableNameDefaultValue = "OutputData";
        private const ETypeKind OutputDataVariableNameDefaultType = ETypeKind.Float;

        internal const string ScriptDisplayName = "Script";

        private string _modelVariableName = ModelVariableNameDefaultValue;
        private string _inputDataVariableName = InputDataVariableNameDefaultValue;
        /// <summary>
        /// The default output variable is a DimensionItem with Id "OutputData" and type Float, so a
        /// new function starts with one output already defined.
        /// </summary>
        private DimensionItem _outputDataVariable = new DimensionItem { Id = OutputDataVariableNameDefaultValue, Type = OutputDataVariableNameDefaultType };
        private DimensionItemCollection _dataArguments = new DimensionItemCollection();
        private DimensionItemCollection _valueArguments = new DimensionItemCollection();
        private string _script;

        [DataMember]
        public DocumentReference<RModel> Model { get; set; }
        
        [DataMember]
        [XmlAttribute]
        [DisplayName(ModelVariableNameDisplayName)]
        [DefaultValue(ModelVariableNameDefaultValue)]
        public string ModelVariableName
        {
            get { return _modelVariableName ?? string.Empty; }
            set { _modelVariableName = GetValidVariableNameOrThrow(nameof(value), value); }
        }

        [DataMember]
        [XmlAttribute]
        [DisplayName(InputDataVariableNameDisplayName)]
        [DefaultValue(InputDataVariableNameDefaultValue)]
        public string InputDataVariableName
        {
            get { return _inputDataVariableName ?? string.Empty; }
            set { _inputDataVariableName = GetValidVariableNameOrThrow(nameof(value), value); }
        }

        [DataMember]
        [DisplayName(OutputDataVariableNameDisplayName)]
        public DimensionItem OutputDataVariable
        {
            get { return _outputDataVariable; }
            // Null is rejected here, while Script accepts null; only the string members fall back
            // to empty text when read.
            set { _outputDataVariable = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        [DataMember]
        public DimensionItemCollection DataArguments
        {
            get { return _dataArguments; }
            set { _dataArguments = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        [DataMember]
        public DimensionItemCollection ValueArguments
        {
            get { return _valueArguments; }
            set { _valueArguments = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        [DataMember]
        [DefaultValue("")]
        public string Script
        {
            // Null is accepted when set and read back as an empty string, which matches the empty
            // DefaultValue.
            get { return _script ?? string.Empty; }
            set { _script = value; }
        }

        /// <summary>
        /// Rejects null with ArgumentNullException and an empty string with
        /// ArgumentOutOfRangeException. Any other text, including " ", is returned unchanged, so no
        /// identifier rules are enforced.
        /// </summary>
        internal static string GetValidVariableNameOrThrow(string paramName, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (value.Length == 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, "Value should not be null or empty string.");
            }

            return value;
        }
    }
}
