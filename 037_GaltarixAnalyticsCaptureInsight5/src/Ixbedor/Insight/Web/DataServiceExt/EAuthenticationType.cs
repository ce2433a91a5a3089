using System;
using System.CodeDom.Compiler;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore")]
    public enum EAuthenticationType {
        None = 0,
        Insight = 1,
        Windows = 2,
        WindowsFixed = 3,
        External = 4,
        ExternalFixed = 5,
        LoginPanel = 6,
        LoginPanelFixed = 7,
        ServiceKey = 8,
    }
}
