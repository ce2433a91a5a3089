using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public class SearchPanel : Component
	{
		#region Private members
		/// <summary>
		/// Stored under the name SetExecuteAction, so renaming the property breaks saved panels.
		/// </summary>
		private EExecuteAction _setExecuteAction = EExecuteAction.None;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the action to be taken upon clicking any of the buttons.
		/// </summary>
		[DataMember]
		[DisplayName("Set buttons execute action")]
		public EExecuteAction SetExecuteAction
		{
			get { return _setExecuteAction; }
			set { _setExecuteAction = value; }
		}

		#endregion		
	}
}
