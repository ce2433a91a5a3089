namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Proxy of the data service's ETimeInterval (the generated reference lacks it): the type
    /// the other proxies name; members as the utility uses them.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common.TypeUtils")]
    public enum ETimeInterval {
        
        /// <remarks/>
        Default,
        
        /// <remarks/>
        Custom,
        
        /// <remarks/>
        Second1,
        
        /// <remarks/>
        Minute1,
        
        /// <remarks/>
        Hour1,
        
        /// <remarks/>
        Day1,
        
        /// <remarks/>
        Week1,
        
        /// <remarks/>
        Month1,
        
        /// <remarks/>
        Quarter1,
        
        /// <remarks/>
        Year1,
    }
}
