// Stand-in for Telerik.Windows.Documents.Model.RadDocument: a rich-text document, kept as the
// XAML element tree it was imported from.
using System.Xml.Linq;

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument
    {
        public RadDocument(XElement root)
        {
            Root = root;
        }

        /// <summary>
        /// The document element (RadDocument or FlowDocument) with its sections, paragraphs and spans.
        /// </summary>
        public XElement Root { get; }
    }
}
