// Stand-in for Microsoft.IdentityModel.Claims.IClaimsPrincipal (Windows Identity Foundation): a
// principal with claims identities.
using System.Security.Principal;

namespace Microsoft.IdentityModel.Claims
{
    public interface IClaimsPrincipal : IPrincipal
    {
        ClaimsIdentityCollection Identities { get; }
    }
}
