/*
 * Search panel layout reused for the record form, which reports RecordForm as its type. Its
 * constructor runs after the base one, so its component style name replaces the search panel's.
 */
using IxbeDor.Insight.Common;
using System.ComponentModel.Design.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    public class RecordFormAppearance : SearchPanelAppearance
	{
        public RecordFormAppearance()
        {
            ComponentStyleName = "Record form style";
        }

        public override EComponentType ComponentType
        {
            get { return EComponentType.RecordForm; }
        }   	
	}
}
