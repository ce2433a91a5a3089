/*
 * Holds one named data-load filter with a list of string values, serializable through both the XML
 * serializer and data contracts. ToString renders it as "name: v1, v2" and hides the values of one
 * password filter name.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DataLoad
{
    [Serializable]
    [DataContract]
    public class DataLoadFilter
    {
        private string _filterName;

        private List<string> _filterValues = new List<string>();


        public DataLoadFilter()
        {
        }
        public DataLoadFilter(string filterName, string filterValue)
        {
            _filterName = filterName;
            // The single-value constructor stores the value as the list's only element, even when
            // it is null.
            _filterValues.Add(filterValue);
        }
        public DataLoadFilter(string filterName, List<string> filterValue)
        {
            _filterName = filterName;
            Sequence.Add(_filterValues, filterValue);
        }

        [XmlAttribute]
        [DataMember]
        public string FilterName
        {
            get { return _filterName; }
            set { _filterName = value; }
        }

        [DataMember]
        public List<string> FilterValues
        {
            get { return _filterValues; }
            set { _filterValues = value; }
        }

        public override string ToString()
        {
            // The list must be non-null here, since the setter accepts whatever list it is given.
            string valueString = String.Join(", ", FilterValues);

            // The match is exact and case-sensitive, and it replaces the joined values with "***".
            if(_filterName == "UserProperties::Password")
                valueString = "***";

            return String.Format("{0}: {1}", _filterName, valueString);
        }
    }
}
