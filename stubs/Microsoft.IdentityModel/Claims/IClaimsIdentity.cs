// Stand-in for Microsoft.IdentityModel.Claims.IClaimsIdentity (Windows Identity Foundation): an identity
// that carries claims.
using System.Security.Principal;

namespace Microsoft.IdentityModel.Claims
{
    public interface IClaimsIdentity : IIdentity
    {
        ClaimCollection Claims { get; }
    }
}
