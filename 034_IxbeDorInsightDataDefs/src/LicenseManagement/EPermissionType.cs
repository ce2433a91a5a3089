/*
 * Permission kinds, where NotDefined is 0 and so the default value.
 */
namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
  public enum EPermissionType
  {
    NotDefined,
    Access
  }
}
