using System.Xml;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Triggers the user code to write xml
    /// </summary>
    /// <param name="writer">The writer.</param>
    public delegate void OnComponentResultSave(XmlTextWriter writer);
}
