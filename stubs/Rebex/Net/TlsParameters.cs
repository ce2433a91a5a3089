// Stand-in for Rebex.Net.TlsParameters (paid Rebex.Networking): the name the server certificate
// must carry and who decides whether it is accepted.
namespace Rebex.Net
{
    public class TlsParameters
    {
        public string CommonName { get; set; }

        public ICertificateVerifier CertificateVerifier { get; set; }
    }
}
