using System.Configuration;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>
	/// The projects a fix imports, in the order given (FixInstallationConfigSection).
	/// </summary>
	public class ImportProjectCollection : ConfigurationElementCollection
	{
		public ImportProjectElement this[int index]
		{
			get { return (ImportProjectElement)BaseGet(index); }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new ImportProjectElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((ImportProjectElement)element).ZipFileName;
		}
	}
}
