// Stand-in for Microsoft.IdentityModel.Claims.Claim (Windows Identity Foundation): one claim, a type and
// a value.
namespace Microsoft.IdentityModel.Claims
{
    public class Claim
    {
        public Claim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; }

        public string Value { get; }
    }
}
