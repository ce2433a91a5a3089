/*
 * WCF service contract for the two batch queries; GetListenerInfo_NotUsedYet on API is not part of
 * it.
 */
using System.ServiceModel;

namespace PADService
{
    [ServiceContract]
    public interface IAPI
    {
        [OperationContract]
        BatchInfo[] GetBatchInfo(string login, string password, int siteId, string siteName);
        [OperationContract]
        ExportedOrDeletedBatchInfo[] GetExportedOrDeletedBatchInfo(string login, string password, string[] batchGuids);
    }
}
