/*
 * Pairs a field identifier with the time format used when drilling down on that field, and exposes
 * that format's interval directly. The type is marked for both binary and data-contract
 * serialization. FieldId and Format are the contract members, while Interval is computed from
 * Format and is not a data member.
 */
namespace IxbeDor.Insight.DataDefs.Olap
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;

    [Serializable]
    [DataContract]
    [DebuggerDisplay("{Interval} {Format.Expression}")]
    public class OlapDrillDownTimeFormat
    {
        #region Fields

        private string fieldId;

        private OlapTimeFormat format;

        #endregion

        #region Public Properties

        [DataMember]
        public string FieldId
        {
            get
            {
                return this.fieldId;
            }
            set
            {
                this.fieldId = value;
            }
        }

        /// <summary>
        /// Read through Format on every access, so Format must be assigned before Interval is used;
        /// the parameterless constructor leaves Format null.
        /// </summary>
        public ETimeInterval Interval
        {
            get
            {
                return this.Format.Interval;
            }
        }

        [DataMember]
        public OlapTimeFormat Format
        {
            get
            {
                return this.format;
            }
            set
            {
                this.format = value;
            }
        }

        #endregion

        #region Constructors and Destructors

        public OlapDrillDownTimeFormat()
        {
        }

        /// <summary>
        /// Rejects a null or empty field id and a null format, so objects built through this
        /// constructor have both set.
        /// </summary>
        public OlapDrillDownTimeFormat(string fieldId, OlapTimeFormat format)
        {
            if (string.IsNullOrEmpty(fieldId))
            {
                throw new ArgumentNullException("dimensionName");
            }

            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            this.FieldId = fieldId;
            this.Format = format;
        }

        #endregion
    }
}
