/*
 * Holds polymorphic settings for process actions. Each concrete class passes its own
 * EProcessActionType to the base constructor, which stores it in ActionType, so the class chosen
 * fixes the type. The KnownType and XmlInclude pairs register the subclasses with the data
 * contract and XML serializers, so a ProcessActionSetting property can hold any of them. Filter
 * and popup-view settings add a Group that starts as "Current view", and popup settings share a
 * Title.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[XmlInclude(typeof(DrillActionSetting))]
	[KnownType(typeof(DrillActionSetting))]
	[XmlInclude(typeof(FilterActionSetting))]
	[KnownType(typeof(FilterActionSetting))]
	[XmlInclude(typeof(PopupActionSetting))]
	[KnownType(typeof(PopupActionSetting))]
	[XmlInclude(typeof(PopupViewActionSetting))]
	[KnownType(typeof(PopupViewActionSetting))]
	[XmlInclude(typeof(PopupGridActionSetting))]
	[KnownType(typeof(PopupGridActionSetting))]
	[XmlInclude(typeof(EmptyActionSetting))]
	[KnownType(typeof(EmptyActionSetting))]
	public abstract class ProcessActionSetting
	{
		public ProcessActionSetting(EProcessActionType type)
		{
			ActionType = type;
		}

		/// <summary>
		/// XmlIgnore keeps ActionType out of XML, so there it comes back only through the
		/// subclass's parameterless constructor, which XmlSerializer calls when it creates the
		/// object.
		/// </summary>
		[DataMember]
		[DisplayName("Action type")]
		[XmlIgnore]
		public EProcessActionType ActionType { get; private set; }
	}

	[DataContract]
	public class DrillActionSetting : ProcessActionSetting
	{
		public DrillActionSetting() : base(EProcessActionType.DrillDown)
		{
		}
	}

	[DataContract]
	public class FilterActionSetting : ProcessActionSetting
	{
		private string _group = "Current view";

		public FilterActionSetting() : base(EProcessActionType.Filter)
		{
		}

		[DataMember]
		public string Group
		{
			get { return _group; }
			set { _group = value; }
		}
	}

	/// <summary>
	/// Repeats the registration for the two popup subclasses so that properties typed as
	/// PopupActionSetting can also deserialize them.
	/// </summary>
	[DataContract]
	[XmlInclude(typeof(PopupViewActionSetting))]
	[KnownType(typeof(PopupViewActionSetting))]
	[XmlInclude(typeof(PopupGridActionSetting))]
	[KnownType(typeof(PopupGridActionSetting))]
	public abstract class PopupActionSetting : ProcessActionSetting
	{
		protected PopupActionSetting(EProcessActionType type) : base(type)
		{
		}

		[DataMember]
		public string Title { get; set; }
	}

	[DataContract]
	public class PopupViewActionSetting : PopupActionSetting
	{
		private string _group = "Current view";

		public PopupViewActionSetting() : base(EProcessActionType.PopupView)
		{
		}

		[DataMember]
		public string ViewId { get; set; }

		[DataMember]
		public string ViewName { get; set; }

		[DataMember]
		public string ProjectId { get; set; }

		[DataMember]
		public string ProjectName { get; set; }

		[DataMember]
		public string Group
		{
			get { return _group; }
			set { _group = value; }
		}
	}

	[DataContract]
	public class PopupGridActionSetting : PopupActionSetting
	{
		public PopupGridActionSetting() : base(EProcessActionType.PopupProcessGrid)
		{
		}
	}
}
