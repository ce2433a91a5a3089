namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Proxy of the data service's ETypeKind (the generated reference lacks it): the type
    /// the other proxies name; members as the utility uses them.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common")]
    public enum ETypeKind {
        
        /// <remarks/>
        String,
        
        /// <remarks/>
        Int,
        
        /// <remarks/>
        Float,
        
        /// <remarks/>
        Bool,
        
        /// <remarks/>
        DateTime,
        
        /// <remarks/>
        Guid,
        
        /// <remarks/>
        Text,
        
        /// <remarks/>
        Binary,
        
        /// <remarks/>
        Nop,
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Empty,
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Object,
        
        /// <remarks/>
        EnumString,
        
        /// <remarks/>
        TextChar,
        
        /// <remarks/>
        Duration,
        
        /// <remarks/>
        Raw,
        
        /// <remarks/>
        Error,
        
        /// <remarks/>
        Simple,
        
        /// <remarks/>
        LastIndex,
    }
}
