/*
 * Refers to a constant document through a DocumentReference instead of holding a value itself. Its
 * Name is the reference's name, so naming the operand renames the reference it holds. The Constant
 * setter turns null into an empty reference, so ConstantId, Name and Clone read the field without
 * a null check. Clone copies the reference too, so a clone can be renamed or repointed without
 * touching the original.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A constant kept as a project document (ConstantDocument) and read by reference, so that
    /// changing the document changes every expression using it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class StoredConstant : BaseOperand
    {
        /// <summary>
        /// The initializer gives a default-constructed operand a reference before any setter runs.
        /// </summary>
        private DocumentReference<ConstantDocument> _constant = new DocumentReference<ConstantDocument>();

        public StoredConstant()
        {
        }

        /// <summary>
        /// A reference to the constant document with the id and name.
        /// </summary>
        public StoredConstant(Guid id, string name)
        {
            // Goes through the Constant setter, so the same null rule applies as for any other
            // assignment.
            Constant = new DocumentReference<ConstantDocument>(id, name);
        }

        /// <summary>
        /// The operand names no constant document.
        /// </summary>
        [XmlIgnore]
        public bool IsUnknown
        {
            get { return Constant == null || Constant.Id == Guid.Empty; }
        }

        public StoredConstant(DocumentReference<ConstantDocument> constant, ETypeKind valueType)
        {
            Constant = constant;
            ValueType = valueType;
        }

        [DataMember]
        public DocumentReference<ConstantDocument> Constant
        {
            get { return _constant; }
            set { _constant = value ?? new DocumentReference<ConstantDocument>(); }
        }

        [XmlIgnore]
        public Guid ConstantId
        {
            get { return _constant.Id; }
        }

        /// <summary>
        /// Because Name is overridden, a name passed to a constructor is stored in the reference,
        /// and ToString shows the document's name.
        /// </summary>
        public override string Name
        {
            get { return _constant.Name; }
            set { _constant.Name = value; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.StoredConstant; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            var result = (StoredConstant)MemberwiseClone();
            // Without this line, the MemberwiseClone copy would share the reference object, and
            // setting Name on the clone would also rename the original.
            result._constant = (DocumentReference<ConstantDocument>)_constant.Clone();
            return result;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
