/*
 * Three print switches for a component: border, title and the component itself, each backed by a
 * field that starts true, so a new instance prints everything until a flag is cleared.
 */
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;


namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    public class PrintSettings
	{
        bool _printBorder = true;
        /// <summary>
        /// DisplayName supplies the label a property editor shows for this flag.
        /// </summary>
        [DataMember]
        [DisplayName("Print border")]
        public bool PrintBorder
		{
			set { _printBorder = value; }
            get { return _printBorder; }
		}

        bool _printTitle = true;
        [DataMember]
        [DisplayName("Print title")]
        public bool PrintTitle
		{
			set { _printTitle = value; }
            get { return _printTitle; }
		}

        bool _printComponent = true;
        [DataMember]
        [DisplayName("Print component")]
        public bool PrintComponent
        {
            set { _printComponent = value; }
            get { return _printComponent; }
        }
    }
}
