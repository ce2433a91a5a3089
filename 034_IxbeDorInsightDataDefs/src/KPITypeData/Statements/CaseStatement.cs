/*
 * Models one row of a CASE expression in a KPI statement tree. A parent CaseStatement holds child
 * statements, and each child pairs a CaseValue range test on an event field with a result
 * constant. Representation renders the range test from the CaseValue's bounds and the two
 * inclusive flags. ToString wraps that test as WHEN ... THEN ... for a child, or emits CASE
 * followed by each child's text for a parent. CaseValue is a plain holder for the two bounds, the
 * result and the field, and Clone copies the flags and clones every child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;


namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
    [Serializable]
    [DataContract]
    [Obsolete("Use ")]
    public class CaseStatement : BaseStatement
    {
        private string _definedVariable;
        private ETypeKind _valueType;
        private bool _isParent;
        private CaseValue _caseValue;
        /// <summary>
        /// Child rows of a parent; it starts empty so ToString and Clone can iterate it on a fresh
        /// instance.
        /// </summary>
        private List<BaseStatement> _statements = new List<BaseStatement>();
        /// <summary>
        /// Defaults to DateTime; neither constructor changes it.
        /// </summary>
        private ETypeKind _compareType = ETypeKind.DateTime;
        /// <summary>
        /// Both bounds default to a strict '&lt;'; setting the inclusive flags makes Representation
        /// render '&lt;=' on that side instead.
        /// </summary>
        private bool _isLeftInclusive = false;
        private bool _isRightInclusive = false;
        private bool _isDirectly = false;

        /// <summary>
        /// caseValue may stay null for a parent row, whose text comes only from its children; a
        /// child row needs it for ToString.
        /// </summary>
        public CaseStatement(string definedVariable, ETypeKind valueType, bool isParent, CaseValue caseValue = null)
        {
            _definedVariable = definedVariable;
            _valueType = valueType;
            _isParent = isParent;
            _caseValue = caseValue;
        }

        public CaseStatement()
        {

        }

        [DefaultValue(false)]
        [DataMember]
        [XmlAttribute]
        public bool IsDirectly
        {
            get { return _isDirectly; }
            set { _isDirectly = value; }
        }
        [DefaultValue(false)]
        [XmlAttribute]
        [DataMember]
        public bool IsLeftValueInclusive
        {
            get { return _isLeftInclusive; }
            set { _isLeftInclusive = value; }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsRightValueInclusive
        {
            get { return _isRightInclusive; }
            set { _isRightInclusive = value; }
        }

        [XmlAttribute]
        [DataMember]
        public ETypeKind CompareType
        {
            get { return _compareType; }
            set { _compareType = value; }
        }

        public CaseValue GetCaseValue()
        {
            return _caseValue;
        }

        [DataMember]
        public CaseValue CaseValue
        {
            get { return _caseValue; }
            set { _caseValue = value; }
        }

        [DataMember]
        public List<BaseStatement> Statements
        {
            get { return _statements; }
            private set { _statements = value; }
        }

        [DataMember]
        public bool IsParent
        {
            get { return _isParent; }
            set { _isParent = value; }
        }

        /// <summary>
        /// Always reports defined, whatever the bounds or children hold.
        /// </summary>
        public override bool Defined
        {
            get
            {
                return true;
            }
        }

        [XmlIgnore]
        [DataMember]
        public override EStatementType StatementType { get { return EStatementType.CaseConditionStatement; } }

        [XmlAttribute]
        [DataMember]
        public override string DefinedVariable
        {
            get { return _definedVariable; }
            set { _definedVariable = value; }
        }

        [XmlIgnore]
        [DataMember]
        public override string Representation
        {
            get
            {
                var leftCompare = string.Empty;

                string compareResult;
                // With no CaseValue the representation is an empty string.
                if (_caseValue != null)
                {
                    // A bound whose Name is empty is left out, giving a one-sided test such as
                    // 'Age < 20'. LeftValue, RightValue and EventField must be non-null here
                    // because their members are read directly.
                    if (!string.IsNullOrEmpty(_caseValue.LeftValue.Name))
                    {
                        compareResult = IsLeftValueInclusive ? "<=" : "<";
                        leftCompare = $"{_caseValue.LeftValue.Representation} {compareResult} ";
                    }

                    leftCompare += _caseValue.EventField.Name;

                    // Example: left bound '10' not inclusive, field Age, right bound '20' with
                    // IsRightValueInclusive true gives '10 < Age <= 20'.
                    if (!string.IsNullOrEmpty(_caseValue.RightValue.Name))
                    {
                        compareResult = IsRightValueInclusive ? "<=" : "<";
                        leftCompare = $"{leftCompare} {compareResult} {_caseValue.RightValue.Representation}";
                    }
                }

                return leftCompare;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // A parent prints CASE and then one line per child, each child rendering its own WHEN
            // ... THEN ... text; the parent's own CaseValue is not printed.
            if (IsParent)
            {
                stringBuilder.AppendLine("CASE");
                foreach (BaseStatement statement in Statements)
                {
                    stringBuilder.AppendLine(statement.ToString());
                }
            }
            else
            {
                stringBuilder.Append("WHEN ");
                stringBuilder.Append(Representation);
                stringBuilder.Append(" THEN ");
                // A child row dereferences CaseValue.ResultValue, so it needs a CaseValue with a
                // result set.
                var res = GetCaseValue();
                stringBuilder.Append(res.ResultValue.Representation);
            }
            return stringBuilder.ToString();
        }
        [DataMember]
        [XmlAttribute]
        public override ETypeKind ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }
        public override void Accept(IStatementVisitor visitor)
        {
        }

        public override object Clone()
        {
            // The new instance shares the same CaseValue object as the original, so edits to its
            // bounds or result show in both.
            CaseStatement result = new CaseStatement(_definedVariable, _valueType, _isParent, _caseValue) { CompareType = _compareType, IsLeftValueInclusive = _isLeftInclusive, IsRightValueInclusive = IsRightValueInclusive, IsDirectly = _isDirectly };
            foreach (BaseStatement statement in _statements)
            {
                // Each child is cast to CaseStatement, so a child of any other statement type
                // makes Clone throw InvalidCastException.
                result.Statements.Add((CaseStatement)statement.Clone());
            }

            return result;
        }
    }

    /// <summary>
    /// Holds the data of one WHEN branch: the lower and upper bound constants, the result constant
    /// and the event field compared between them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CaseValue
    {
        private Constant _leftValue;
        private Constant _rightValue;
        private Constant _resultValue;
        private FieldOperand _eventField;

        public CaseValue(Constant leftValue, Constant rightValue, Constant resultValue, FieldOperand eventField)
        {
            _leftValue = leftValue;
            _rightValue = rightValue;
            _resultValue = resultValue;
            _eventField = eventField;
        }

        public CaseValue()
        {

        }
        [DataMember]
        public Constant LeftValue
        {
            get { return _leftValue; }
            set { _leftValue = value; }
        }

        [DataMember]
        public Constant RightValue
        {
            get { return _rightValue; }
            set { _rightValue = value; }
        }

        [DataMember]
        public Constant ResultValue
        {
            get { return _resultValue; }
            set { _resultValue = value; }
        }

        [DataMember]
        public FieldOperand EventField
        {
            get { return _eventField; }
            set { _eventField = value; }
        }
    }
}
