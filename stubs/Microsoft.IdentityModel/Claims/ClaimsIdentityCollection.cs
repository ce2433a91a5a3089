// Stand-in for Microsoft.IdentityModel.Claims.ClaimsIdentityCollection (Windows Identity Foundation):
// the identities of a principal.
using System.Collections.ObjectModel;

namespace Microsoft.IdentityModel.Claims
{
    public class ClaimsIdentityCollection : Collection<IClaimsIdentity>
    {
    }
}
