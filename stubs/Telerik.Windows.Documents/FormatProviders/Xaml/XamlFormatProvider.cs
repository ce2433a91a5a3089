// Stand-in for Telerik.Windows.Documents.FormatProviders.Xaml.XamlFormatProvider: reads a document
// written as XAML.
using System.Xml.Linq;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Xaml
{
    public class XamlFormatProvider
    {
        public RadDocument Import(string input)
        {
            return new RadDocument(XElement.Parse(input, LoadOptions.PreserveWhitespace));
        }
    }
}
