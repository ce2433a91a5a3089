/*
 * Rebex TLS certificate callback that accepts the server's chain only when it validates against
 * the expected common name. On failure it rejects the chain and stores one readable message per
 * failure flag in Errors, which the FTP client writes to the task log after connecting.
 */
using System;
using System.Collections.Generic;
using Rebex.Net;
using Rebex.Security.Certificates;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp
{
    internal class CertificateVerifier : ICertificateVerifier
    {
        private readonly List<string> _errors = new List<string>();
        public List<string> Errors => _errors;

        public TlsCertificateAcceptance Verify(TlsSocket socket, string commonName, CertificateChain certChain)
        {
            ValidationResult result = certChain.Validate(commonName, ValidationOptions.None);
            if (result.Valid)
                return TlsCertificateAcceptance.Accept;

            ValidationStatus status = result.Status;
            var values = (ValidationStatus[])Enum.GetValues(typeof(ValidationStatus));
            // Errors is cleared only when validation fails, so it holds the messages from the
            // latest failed check; a later successful check leaves them in place.
            Errors.Clear();

            foreach (ValidationStatus value in values)
            {
                // Status is a flag set, and each enum value found in it adds one message;
                // TimeNotValid together with CnNotMatch gives two entries.
                if ((status & value) != 0)
                {
                    status ^= value;
                    string message;
                    switch (value)
                    {
                        case ValidationStatus.TimeNotValid:
                            message = "Server certificate has expired or is not valid yet.";
                            break;
                        case ValidationStatus.Revoked:
                            message = "Server certificate has been revoked.";
                            break;
                        case ValidationStatus.UnknownCA:
                            message = "Server certificate was issued by an unknown authority.";
                            break;
                        case ValidationStatus.RootNotTrusted:
                            message = "Server certificate was issued by an untrusted authority.";
                            break;
                        case ValidationStatus.IncompleteChain:
                            message = "Server certificate does not chain up to a trusted root authority.";
                            break;
                        case ValidationStatus.Malformed:
                            message = "Server certificate is malformed.";
                            break;
                        case ValidationStatus.CnNotMatch:
                            message = "Server hostname does not match the certificate.";
                            break;
                        case ValidationStatus.UnknownError:
                            // The library's error code is shown in hexadecimal.
                            message = $"Error {result.ErrorCode:x} encountered while validating server's certificate.";
                            break;
                        default:
                            // Flags without their own message fall back to the enum name.
                            message = value.ToString();
                            break;
                    }

                    Errors.Add(message);
                }
            }

            // Any failed validation returns Other instead of Accept.
            return TlsCertificateAcceptance.Other;
        }
    }
}
