// Stand-in for Microsoft.IdentityModel.Claims.ClaimCollection (Windows Identity Foundation): the claims
// of an identity.
using System.Collections.ObjectModel;

namespace Microsoft.IdentityModel.Claims
{
    public class ClaimCollection : Collection<Claim>
    {
    }
}
