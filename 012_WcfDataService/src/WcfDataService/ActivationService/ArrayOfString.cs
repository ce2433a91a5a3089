namespace WcfDataService.ActivationService {
    
    /// <summary>
    /// String list as the activation service's WSDL names it (items serialized as "string").
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://activation.example/", ItemName="string")]
    public class ArrayOfString : System.Collections.Generic.List<string> {
    }
}
