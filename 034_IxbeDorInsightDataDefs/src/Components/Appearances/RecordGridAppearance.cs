/*
 * Grid appearance for the record grid that adds one serialized setting, the edit mode, alongside
 * the inherited grid settings.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;


namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class RecordGridAppearance : GridAppearance
	{
        /// <summary>
        /// Holds default(EEditMode) until it is assigned or deserialized, because there is no
        /// initializer.
        /// </summary>
        private EEditMode _editMode;

        /// <summary>
        /// Gets Component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get { return EComponentType.RecordGrid; }
        }

        /// <summary>
        /// This is a plain field wrapper, and any EEditMode value, including one cast from an
        /// integer outside the named members, is kept unchanged.
        /// </summary>
        [DataMember]
        [DisplayName("Edit Mode")]
        public EEditMode EditMode
        {
            get { return _editMode; }
            set { _editMode = value; }
        }
    }
}
