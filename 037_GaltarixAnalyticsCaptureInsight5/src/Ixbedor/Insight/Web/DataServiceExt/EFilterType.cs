namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Proxy of the data service's EFilterType (the generated reference lacks it): the type
    /// the other proxies name; members as the utility uses them.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common.TypeUtils")]
    public enum EFilterType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Equal,
        
        /// <remarks/>
        NotEqual,
        
        /// <remarks/>
        Between,
        
        /// <remarks/>
        Range,
        
        /// <remarks/>
        Less,
        
        /// <remarks/>
        LessOrEqual,
        
        /// <remarks/>
        Greater,
        
        /// <remarks/>
        GreaterOrEqual,
        
        /// <remarks/>
        Starts,
        
        /// <remarks/>
        Ends,
        
        /// <remarks/>
        Includes,
        
        /// <remarks/>
        EqualsIgnoreCase,
        
        /// <remarks/>
        Like,
        
        /// <remarks/>
        And,
        
        /// <remarks/>
        Or,
        
        /// <remarks/>
        IsNotNull,
        
        /// <remarks/>
        IsNull,
        
        /// <remarks/>
        WhereIn,
        
        /// <remarks/>
        WhereNotIn,
        
        /// <remarks/>
        NotLike,
        
        /// <remarks/>
        IsIncludedInAllOf,
        
        /// <remarks/>
        NotIncludedInAnyOf,
        
        /// <remarks/>
        IsIncludedInOneOf,
        
        /// <remarks/>
        NotIncludedInOneOf,
    }
}
