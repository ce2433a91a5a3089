/*
 * Describes an R model document made of a DB mapping, dimension items, an R script, and the
 * variable names that stand for the model and its input data, serialized both by data contract and
 * by XML. Several interface members are fixed rather than stored: events are saved in overwrite
 * mode, dimension data is never stored to a database, the DB name is always empty, and the
 * insert-select flag simply mirrors IsDirectQuery.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
	[DataContract(IsReference = true)]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "RModel", DocumentBuilder = typeof(RModelBuilder), DocumentType = EDocumentType.Data, CanSaveData = false)]
    public sealed class RModel:RepositoryDocument, IDBMappingDocument, IDimensionItemsHolder
	{
        const string LastGenerationTimeDisplayName = "Last generation time";

        #region DataMembers

        DBMapping _dbMapping = new DBMapping();

        [DataMember]
        public DBMapping DBMapping
        {
            get { return _dbMapping; }
            // Null is rejected with ArgumentNullException, so readers can rely on DBMapping never
            // being null once it is set through this property.
            set { _dbMapping = value ?? throw new ArgumentNullException("value"); }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsDirectQuery
        {
            get;
            set;
        }

        /// <summary>
        /// Implemented explicitly, so the interface flag is reachable only through
        /// IDBMappingDocument and always equals IsDirectQuery.
        /// </summary>
        bool IDBMappingDocument.IsInsertSelectQuery => IsDirectQuery;

        public Common.EEventSavingMode SaveEventToRepository => Common.EEventSavingMode.Overwrite;

        DimensionItemCollection _items = new DimensionItemCollection();

        [DataMember]
        public DimensionItemCollection Items
        {
            get { return _items; }
            set { _items = value ?? throw new ArgumentNullException("value"); }
        }
        
        string _timeDimensionId;
        [DataMember(EmitDefaultValue = false)]
        [XmlAttribute]
        [DefaultValue("")]
        public string TimeDimensionId
        {
            // A null backing field reads back as an empty string. EmitDefaultValue = false leaves
            // a null value out of the data contract.
            get { return _timeDimensionId ?? string.Empty; }
            set { _timeDimensionId = value; }
        }

        bool IDimensionItemsHolder.StoreDataToDatabase => false;

        /// <summary>
        /// The getter always returns an empty string and the setter discards its value, so
        /// assigning a name through IDBName has no effect.
        /// </summary>
        string IDBName.DBName
        {
            get
            {
                return string.Empty;
            }
            set
            {
                
            }
        }
        #endregion

        #region Properties
        string _modelVariableName = "Model";
        [DataMember]
        [XmlAttribute]
        [DisplayName("Model variable name")]
        [DefaultValue("Model")]
        public string ModelVariableName
        {
            get { return _modelVariableName ?? string.Empty; }
            // Whatever RFunction.GetValidVariableNameOrThrow returns is stored, and "value" is
            // passed to it as the parameter name. The same check guards InputDataVariableName.
            set { _modelVariableName = RFunction.GetValidVariableNameOrThrow("value", value); }
        }
        /// <summary>
        /// This property is not a DataMember and always reads true, whatever is assigned to it.
        /// </summary>
        public bool RebuildIndexes
        {
            get
            {
                return true;
            }
            set
            {
                // for backward compatibility
            }
        }

        string _inputDataVariableName = "InputData";
        [DataMember]
        [XmlAttribute]
        [DisplayName("Input data variable name")]
        [DefaultValue("InputData")]
        public string InputDataVariableName
        {
            get { return _inputDataVariableName ?? string.Empty; }
            set { _inputDataVariableName = RFunction.GetValidVariableNameOrThrow("value", value); }
        }
        
        string _script = null;

        [DataMember]
        [DefaultValue("")]
        public string Script
        {
            get { return _script ?? string.Empty; }
            set { _script = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        [DisplayName("Last generation time")]
        [ReadOnly(true)]
        public DateTime? LastGenerationTime
        {
            get; set;
        }
        /// <summary>
        /// XmlSerializer follows the ShouldSerialize naming pattern, so LastGenerationTime is
        /// written to XML only when it has a value. EditorBrowsable hides the method from
        /// IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeLastGenerationTime()
        {
            return LastGenerationTime != null;
        }

        #endregion
	}
}
