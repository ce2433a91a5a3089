// Stand-in for Rebex.Net.TlsCertificateAcceptance (paid Rebex.Networking): a verifier's verdict.
namespace Rebex.Net
{
    public enum TlsCertificateAcceptance
    {
        Accept,
        Other
    }
}
