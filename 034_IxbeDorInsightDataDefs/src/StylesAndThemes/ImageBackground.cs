/*
 * Background holding raw image bytes and a stretch mode kept as a free-form string; neither value
 * is checked, and both are serialized members that stay null unless set.
 */
using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    public class ImageBackground : Background
    {
        private string _stretch;
        private byte[] _data;

        public ImageBackground()
        {
        }

        public ImageBackground(string stretch)
        {
            _stretch = stretch;
        }

        [DataMember]
        public string Stretch
        {
            get { return _stretch; }
            set { _stretch = value; }
        }

        [DataMember]
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
