namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Proxy of the data service's EStatementType (the generated reference lacks it): the type
    /// the other proxies name; members as the utility uses them.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.KPITypeData")]
    public enum EStatementType {
        
        /// <remarks/>
        MathExpression,
        
        /// <remarks/>
        Formula,
        
        /// <remarks/>
        EmptyStatement,
        
        /// <remarks/>
        SupplyChainKPIFunction,
        
        /// <remarks/>
        ConditionStatement,
        
        /// <remarks/>
        CaseConditionStatement,
        
        /// <remarks/>
        SUMFunctionForEvent,
        
        /// <remarks/>
        MEANFunctionForEvent,
        
        /// <remarks/>
        LASTFunctionForEvent,
        
        /// <remarks/>
        NumberFunctionForEvent,
        
        /// <remarks/>
        FirstFunctionForEvent,
        
        /// <remarks/>
        MEANWeightedByFunctionForEvent,
        
        /// <remarks/>
        OneStandartDiviationFunctionForEvent,
        
        /// <remarks/>
        NumberOfDiviationsFunctionForEvent,
        
        /// <remarks/>
        MedianFunctionForEvent,
        
        /// <remarks/>
        SpreadFunctionForEvent,
        
        /// <remarks/>
        DisplayTextFunctionForEvent,
        
        /// <remarks/>
        MinimumFunctionForEvent,
        
        /// <remarks/>
        MaximumFunctionForEvent,
        
        /// <remarks/>
        DisplayRangeMinMaxFunctionForEvent,
        
        /// <remarks/>
        SortByAndTakeFirstFunctionForEvent,
        
        /// <remarks/>
        SortByAndTakeLastFunctionForEvent,
        
        /// <remarks/>
        CountDistinctFunctionForEvent,
        
        /// <remarks/>
        SUMFunctionForArray,
        
        /// <remarks/>
        MEANFunctionForArray,
        
        /// <remarks/>
        NumberFunctionForArray,
        
        /// <remarks/>
        FirstFunctionForArray,
        
        /// <remarks/>
        LastFunctionForArray,
        
        /// <remarks/>
        SUMFunctionForSubprocesses,
        
        /// <remarks/>
        MEANFunctionForSubprocesses,
        
        /// <remarks/>
        LASTFunctionForSubprocesses,
        
        /// <remarks/>
        NumberFunctionForSubprocesses,
        
        /// <remarks/>
        FirstFunctionForSubprocesses,
        
        /// <remarks/>
        CountDistinctFunctionForSubprocesses,
        
        /// <remarks/>
        SUMFunctionForProcesses,
        
        /// <remarks/>
        MEANFunctionForProcesses,
        
        /// <remarks/>
        LASTFunctionForProcesses,
        
        /// <remarks/>
        NumberFunctionForProcesses,
        
        /// <remarks/>
        FirstFunctionForProcesses,
        
        /// <remarks/>
        CountDistinctFunctionForProcesses,
        
        /// <remarks/>
        SUMFunctionForProcessStates,
        
        /// <remarks/>
        MEANFunctionForProcessStates,
        
        /// <remarks/>
        LASTFunctionForProcessStates,
        
        /// <remarks/>
        NumberFunctionForProcessStates,
        
        /// <remarks/>
        FirstFunctionForProcessStates,
        
        /// <remarks/>
        CountDistinctFunctionForProcessStates,
    }
}
