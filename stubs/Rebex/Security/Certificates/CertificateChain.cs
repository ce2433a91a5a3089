// Stand-in for Rebex.Security.Certificates.CertificateChain (paid Rebex.Common): the certificate a
// server showed, validated through the platform's X509Chain (revocation is not looked up: no
// network here, so an unknown revocation state is no error).
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Certificates
{
    public class CertificateChain
    {
        private readonly X509Certificate2 certificate;
        private readonly string handshakeHost;
        private readonly SslPolicyErrors handshakeErrors;

        internal CertificateChain(X509Certificate certificate, string handshakeHost, SslPolicyErrors handshakeErrors)
        {
            this.certificate = certificate == null ? null : new X509Certificate2(certificate);
            this.handshakeHost = handshakeHost;
            this.handshakeErrors = handshakeErrors;
        }

        public ValidationResult Validate(string serverName, ValidationOptions options)
        {
            if (certificate == null)
                return new ValidationResult(ValidationStatus.Malformed, 0);

            ValidationStatus status = 0;
            long unknown = 0;
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate);
                foreach (var element in chain.ChainStatus)
                {
                    switch (element.Status)
                    {
                        case X509ChainStatusFlags.NoError:
                        case X509ChainStatusFlags.RevocationStatusUnknown:
                        case X509ChainStatusFlags.OfflineRevocation:
                            break;
                        case X509ChainStatusFlags.NotTimeValid:
                        case X509ChainStatusFlags.NotTimeNested:
                            status |= ValidationStatus.TimeNotValid;
                            break;
                        case X509ChainStatusFlags.Revoked:
                            status |= ValidationStatus.Revoked;
                            break;
                        case X509ChainStatusFlags.UntrustedRoot:
                            status |= ValidationStatus.RootNotTrusted;
                            break;
                        case X509ChainStatusFlags.PartialChain:
                            status |= ValidationStatus.IncompleteChain;
                            break;
                        case X509ChainStatusFlags.NotSignatureValid:
                        case X509ChainStatusFlags.InvalidExtension:
                        case X509ChainStatusFlags.InvalidBasicConstraints:
                        case X509ChainStatusFlags.HasNotSupportedNameConstraint:
                            status |= ValidationStatus.Malformed;
                            break;
                        default:
                            status |= ValidationStatus.UnknownError;
                            unknown |= (long)element.Status;
                            break;
                    }
                }
            }

            // The handshake checked the name against the host connected to; another name is
            // compared with the certificate's DNS name.
            var nameMatches = string.Equals(serverName, handshakeHost, StringComparison.OrdinalIgnoreCase)
                ? (handshakeErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0
                : string.Equals(serverName, certificate.GetNameInfo(X509NameType.DnsName, false), StringComparison.OrdinalIgnoreCase);
            // Only the one name GetNameInfo returns is compared, exactly and with no wildcard
            // handling, so a certificate for *.host or one naming the server in a later subject
            // alternative name fails here, though Rebex matches those.
            if (!nameMatches)
                status |= ValidationStatus.CnNotMatch;

            return new ValidationResult(status, unknown);
        }
    }
}
