namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Proxy of the data service's EDriverDisplayMode (the generated reference lacks it): the type
    /// the other proxies name; members as the utility uses them.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common")]
    public enum EDriverDisplayMode {
        
        /// <remarks/>
        DropDownList,
        
        /// <remarks/>
        Panel,
        
        /// <remarks/>
        MenuStyle,
    }
}
