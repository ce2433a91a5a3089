/*
 * Action permission outcomes: Allowed is 0, NotAllowed is 1 and Expired is 2.
 */
namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
  public enum EActionPermissionStatus
  {
    Allowed, NotAllowed, Expired
  }
}
