using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Olap;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The Studio application's model: the viewer model plus what the designer needs (field
    /// transformation functions, calendars, financial year, external programs, OLAP time formats).
    /// </summary>
    [DataContract]
    [Serializable]
    public class StudioModel : ViewerModel
    {
        [DataMember]
        public bool UseSourceFolder { get; set; }

        [DataMember]
        public List<DBMappingTransformationFunction> TransformationFunctions { get; set; }

        [DataMember]
        public List<CalendarObject> Calendars { get; set; }

        [DataMember]
        public FinancialYear FinanciaYear { get; set; }

        [DataMember]
        public List<ExternalProgram> ExternalPrograms { get; set; }

        [DataMember]
        public List<OlapTimeFormats.OlapTimeFormatGroup> OlapTimeFormatGroups { get; set; }
    }
}
