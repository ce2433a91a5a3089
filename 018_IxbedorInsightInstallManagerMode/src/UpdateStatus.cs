/*
 * Describes the state of an available update, from none up to downloaded and ready.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class UpdateStatus
    {
        public enum StatusEnum
        {
            NotAvailable,

            Available,

            Loading,

            ReadyToInstall
        }
    }
}
