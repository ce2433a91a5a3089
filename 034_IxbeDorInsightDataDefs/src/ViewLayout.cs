/*
 * A view layout document with a name, size, theme reference and orientation, serialized as XML
 * through the empty builder.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, DocumentBuilder = typeof(EmptyDocumentBuilder), Category = "ViewLayout")]
    public class ViewLayout : InsightObject
    {
        /// <summary>
        /// Overridden to add the DataMember and DisplayName attributes to the base Name.
        /// </summary>
        [DataMember]
        [DisplayName("Name")]
        public override string Name
        {
            get;
            set;
        }

        [DataMember]
        [DisplayName("Width")]
        public int Width
        {
            get;
            set;
        }

        [DataMember]
        [DisplayName("Height")]
        public int Height
        {
            get;
            set;
        }

        [DataMember]
        [DisplayName("Theme")]
        public InsightObjectReference<DashboardTheme> Theme
        {
            get;
            set;
        }

        /// <summary>
        /// New layouts default to AllOrientation.
        /// </summary>
        [DataMember]
        [DisplayName("Orientation")]
        public EViewLayoutOrientation Orientation
        {
            get;
            set;
        } = EViewLayoutOrientation.AllOrientation;

        /// <summary>
        /// Returns a fixed type string matching the document's Category.
        /// </summary>
        public override string GetObjectType() => "ViewLayout";
    }
}
