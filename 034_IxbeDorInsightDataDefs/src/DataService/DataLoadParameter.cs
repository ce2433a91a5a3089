using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DataLoad;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// What a client asks a data load (or a delete of loaded data) to cover: the documents (plans)
    /// by id and name, the period and the dimension filters. BeginingOfTime/UseHistoryDate open the
    /// start of the period, Future/CurrentTime set its end.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataLoadParameter
    {
        private Guid[] _documentIds = new Guid[0];
        private string[] _documentNames = new string[0];
        private List<DataLoadFilter> _filters = new List<DataLoadFilter>();

        [DataMember]
        public Guid[] DocumentIds
        {
            get { return _documentIds; }
            set { _documentIds = value ?? new Guid[0]; }
        }

        [DataMember]
        public string[] DocumentNames
        {
            get { return _documentNames; }
            set { _documentNames = value ?? new string[0]; }
        }

        [DataMember]
        public DateTime From { get; set; }

        [DataMember]
        public DateTime To { get; set; }

        [DataMember]
        public bool BeginingOfTime { get; set; }

        [DataMember]
        public bool UseHistoryDate { get; set; }

        [DataMember]
        public bool Future { get; set; }

        [DataMember]
        public bool CurrentTime { get; set; }

        [DataMember]
        public bool SaveToDate { get; set; }

        [DataMember]
        public List<DataLoadFilter> Filters
        {
            get { return _filters; }
            set { _filters = value ?? new List<DataLoadFilter>(); }
        }
    }
}
