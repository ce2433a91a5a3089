// Stand-in for the activation (licence) web service: every request is refused with a SOAP fault, so a
// trial licence download fails as it does when the trial is over, and the licence checks stay in force.
using System.ServiceModel;
using System.Threading.Tasks;
using WcfDataService.ActivationService;

namespace ActivationService
{
    public class RefusingActivationService : ActivationServiceSoap
    {
        private static FaultException Refusal() => new FaultException("The activation service refuses every request.");

        public RequestForTrialLicenseResponse RequestForTrialLicense(RequestForTrialLicenseRequest request) => throw Refusal();

        public Task<RequestForTrialLicenseResponse> RequestForTrialLicenseAsync(RequestForTrialLicenseRequest request) => Task.FromException<RequestForTrialLicenseResponse>(Refusal());

        public GetTrialLicenseResponse GetTrialLicense(GetTrialLicenseRequest request) => throw Refusal();

        public Task<GetTrialLicenseResponse> GetTrialLicenseAsync(GetTrialLicenseRequest request) => Task.FromException<GetTrialLicenseResponse>(Refusal());
    }
}
