/*
 * Sends XMLA Discover and Execute calls as document/literal SOAP over HTTP and hands back the raw
 * returned XML element. A caller builds DiscoverRestrictions and DiscoverProperties with their
 * nested lists, or an ExecuteCommand, and passes them to MsXmlAnalysis. The inherited Invoke
 * serializes them into the XMLA namespace with XmlSerializer, posts them to Url and reads back the
 * element named return. Execute reuses DiscoverProperties, so both calls share one property type.
 * No constructor here sets Url, so callers set it before calling.
 */
namespace IxbeDor.Insight.DataBaseManager.Adomd
{
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System.Xml.Schema;

	/// <summary>
	/// XmlSerializer writes each property as an element named after it in the XMLA namespace, so
	/// renaming a property changes the element name sent.
	/// </summary>
	/// <summary>
	/// XML for Analysis (XMLA) SOAP client: Discover and Execute requests to the service at Url.
	/// </summary>
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="MsXmlAnalysisSoap", Namespace="urn:schemas-microsoft-com:xml-analysis")]
	public class MsXmlAnalysis : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		/// <summary>
		/// Wrapped style places RequestType, Restrictions and Properties inside one Discover
		/// element in the XMLA namespace and uses the parameter names as element names, so renaming
		/// a parameter changes the request. The SOAPAction is the Discover URN.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-microsoft-com:xml-analysis:Discover", RequestNamespace="urn:schemas-microsoft-com:xml-analysis", ResponseNamespace="urn:schemas-microsoft-com:xml-analysis", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute("return")]
		public System.Xml.XmlElement Discover(string RequestType, DiscoverRestrictions Restrictions, DiscoverProperties Properties)
		{
			// Invoke blocks until the response arrives, and a SOAP fault surfaces as a
			// SoapException rather than as a return value.
			object[] results = this.Invoke("Discover", new object[] { RequestType, Restrictions, Properties });
			// The response carries one value, the return element, so it sits at index 0. It comes
			// back as an untyped XmlElement that callers parse themselves.
			return (System.Xml.XmlElement)results[0];
		}

		/// <summary>
		/// Uses the same wrapped literal binding as Discover, with Command and Properties as child
		/// elements of an Execute element.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-microsoft-com:xml-analysis:Execute", RequestNamespace="urn:schemas-microsoft-com:xml-analysis", ResponseNamespace="urn:schemas-microsoft-com:xml-analysis", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute("return")]
		public System.Xml.XmlElement Execute(ExecuteCommand Command, DiscoverProperties Properties)
		{
			object[] results = this.Invoke("Execute", new object[] { Command, Properties });
			// As in Discover, the single return element is at index 0.
			return (System.Xml.XmlElement)results[0];
		}
	}

	/// <summary>
	/// Restrictions of a Discover request.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:xml-analysis")]
	[Serializable]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class DiscoverRestrictions
	{
		/// <summary>
		/// This property has no IsNullable setting, so a null RestrictionList is left out of the
		/// request entirely.
		/// </summary>
		public DiscoverRestrictionsRestrictionList RestrictionList { get; set; }
	}

	/// <summary>
	/// Each restriction carries IsNullable=true, so an unset restriction is still written as an
	/// empty element marked xsi:nil instead of being omitted.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:xml-analysis")]
	[Serializable]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class DiscoverRestrictionsRestrictionList
	{
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string CATALOG_NAME { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string CUBE_NAME { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string CUBE_TYPE { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string DIMENSION_UNIQUE_NAME { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string HIERARCHY_UNIQUE_NAME { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string LEVEL_UNIQUE_NAME { get; set; }
		/// <summary>
		/// With a nullable uint, null becomes a nil element and a set value is written as a number,
		/// e.g. 2 becomes &lt;LEVEL_NUMBER&gt;2&lt;/LEVEL_NUMBER&gt;.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public uint? LEVEL_NUMBER { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string MEMBER_UNIQUE_NAME { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public uint? TREE_OP { get; set; }
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string MEASURE_UNIQUE_NAME { get; set; }
		/// <summary>
		/// PROPERTY_NAME keeps an explicit backing field where the others use auto properties.
		/// Serialization is the same either way, because XmlSerializer sees only the public
		/// property.
		/// </summary>
		private string pROPERTY_NAMEField;
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string PROPERTY_NAME {
			get {
				return this.pROPERTY_NAMEField;
			}
			set {
				this.pROPERTY_NAMEField = value;
			}
		}
	}

	/// <summary>
	/// This empty base is the named XMLA schema type, and DiscoverProperties derives from it to add
	/// the property list.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:schemas-microsoft-com:xml-analysis")]
	[Serializable]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class PropertiesType
	{
	}

	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:xml-analysis")]
	[Serializable]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class DiscoverProperties : PropertiesType
	{
		private DiscoverPropertiesPropertyList propertyListField;

		/// <summary>
		/// A null PropertyList is omitted, so Properties is then sent as an empty element.
		/// </summary>
		public DiscoverPropertiesPropertyList PropertyList {
			get {
				return this.propertyListField;
			}
			set {
				this.propertyListField = value;
			}
		}
	}

	/// <summary>
	/// Every property here is IsNullable, so whenever PropertyList is set the request carries all
	/// fourteen elements, with nil marking the unset ones.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:xml-analysis")]
	[Serializable]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class DiscoverPropertiesPropertyList
	{
		/// <summary>
		/// XmlSerializer takes element names and order from the public properties below, not from
		/// these backing fields.
		/// </summary>
		private string axisFormatField;

		private int? beginRangeField;

		private string catalogField;

		private string contentField;

		private string cubeField;

		private string dataSourceInfoField;

		private int? endRangeField;

		private string formatField;

		private string localIdentifierField;

		private string mDXSupportField;

		private string providerNameField;

		private string providerVersionField;

		private string stateSupportField;

		private int? timeoutField;

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string AxisFormat {
			get {
				return this.axisFormatField;
			}
			set {
				this.axisFormatField = value;
			}
		}

		/// <summary>
		/// BeginRange and EndRange are nullable ints, so null yields a nil element and only a set
		/// number, such as 0 or 10, is written as a value.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public int? BeginRange {
			get {
				return this.beginRangeField;
			}
			set {
				this.beginRangeField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public int? EndRange {
			get {
				return this.endRangeField;
			}
			set {
				this.endRangeField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string Catalog {
			get {
				return this.catalogField;
			}
			set {
				this.catalogField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string Cube {
			get {
				return this.cubeField;
			}
			set {
				this.cubeField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string Content {
			get {
				return this.contentField;
			}
			set {
				this.contentField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string DataSourceInfo {
			get {
				return this.dataSourceInfoField;
			}
			set {
				this.dataSourceInfoField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string Format {
			get {
				return this.formatField;
			}
			set {
				this.formatField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string LocalIdentifier {
			get {
				return this.localIdentifierField;
			}
			set {
				this.localIdentifierField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string MDXSupport {
			get {
				return this.mDXSupportField;
			}
			set {
				this.mDXSupportField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string ProviderName {
			get {
				return this.providerNameField;
			}
			set {
				this.providerNameField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string ProviderVersion {
			get {
				return this.providerVersionField;
			}
			set {
				this.providerVersionField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string StateSupport {
			get {
				return this.stateSupportField;
			}
			set {
				this.stateSupportField = value;
			}
		}

		/// <summary>
		/// Timeout is written like the range values, and its number goes to the server as given,
		/// with no unit conversion here.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public int? Timeout {
			get {
				return this.timeoutField;
			}
			set {
				this.timeoutField = value;
			}
		}
	}

	/// <summary>
	/// Holds the statement text of an Execute request.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:xml-analysis")]
	[Serializable]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class ExecuteCommand
	{
		/// <summary>
		/// A null Statement is sent as a nil element and is not omitted.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
		public string Statement { get; set; }
	}
}
