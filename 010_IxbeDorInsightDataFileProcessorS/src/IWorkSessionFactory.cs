using System.Threading.Tasks;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
	/// <summary>
	/// Opens and closes the browser sessions ChromeSessionPool hands out.
	/// </summary>
	public interface IWorkSessionFactory
	{
		Task<ChromeSessionWrapper> CreateSession();

		void CloseSession(ChromeSessionWrapper session);
	}
}
