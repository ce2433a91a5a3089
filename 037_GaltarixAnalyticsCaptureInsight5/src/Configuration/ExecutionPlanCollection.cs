/*
 * Lets the configuration system read the ExecutionPlans entries. It creates an
 * ExecutionPlanElement for each entry and keys each one by its Name.
 */
using System.Configuration;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The execution plans of an imported project (ImportProjectElement).
	/// </summary>
	public class ExecutionPlanCollection : ConfigurationElementCollection
	{
		public ExecutionPlanElement this[int index]
		{
			get { return (ExecutionPlanElement)BaseGet(index); }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new ExecutionPlanElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// The key is the required name attribute, so entries are told apart by name.
			return ((ExecutionPlanElement)element).Name;
		}
	}
}
