/*
 * Carries one zoom step as a serializable data contract: X and Y value arrays, a zoom-in flag and
 * a description, each kept in a backing field behind a plain property with no checks.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class ZoomInfo
    {
        #region Private Members
        /// <summary>
        /// Both arrays stay null until set, and the getters return the stored array itself, so
        /// changes a caller makes to it reach this object.
        /// </summary>
        private object[] _xValues;
        private object[] _yValues;
        private bool _isZoomIn;
        private string _description;
        #endregion

        #region Public Properties
        
        [DataMember]
        public object[] XValues
        {
            get { return _xValues; }
            set { _xValues = value; }
        }

        [DataMember]
        public object[] YValues
        {
            get { return _yValues; }
            set { _yValues = value; }
        }

        [DataMember]
        public bool IsZoomIn
        {
            get { return _isZoomIn; }
            set { _isZoomIn = value; }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }        
        #endregion
    }
}
