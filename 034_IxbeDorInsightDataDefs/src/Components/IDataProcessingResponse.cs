/*
 * Exposes the calculation statistics that a data processing response carries; the contract defines
 * only a getter.
 */
using IxbeDor.Insight.DataDefs.DataService;
using WCF = System.ServiceModel;
using WS = System.ServiceModel.Web;

namespace IxbeDor.Insight.DataDefs.Components
{
    public interface IDataProcessingResponse
    {
        CalculationStatistics CalculationStatistics { get; }
    }
}
