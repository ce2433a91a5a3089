/*
 * Holds the serializable appearance settings for the language selection component. It has one data
 * member, Settings, serialized as "settings". ComponentType always reports
 * EComponentType.LanguageSelection.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract()]
    public class LanguageSelectionAppearance : BaseComponentAppearance
    {
        [DataMember(Name = "settings")]
        [DisplayName("Settings")]
        public SimpleModeSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }


        #region Constructors

        public LanguageSelectionAppearance()
        {
            //Do Nothing
        }
        #endregion

        public override EComponentType ComponentType
        {
            get { return EComponentType.LanguageSelection; }
        }

        /// <summary>
        /// Created here so a newly constructed appearance never returns null from Settings. A
        /// serializer that skips constructors, as DataContractSerializer does, leaves this null
        /// unless the data supplies it.
        /// </summary>
        private SimpleModeSettings _settings = new SimpleModeSettings();

    }
}
