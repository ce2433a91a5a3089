// Stand-in for Rebex.Security.Certificates.ValidationStatus (paid Rebex.Common): the problems found
// with a server certificate, as bits.
using System;

namespace Rebex.Security.Certificates
{
    [Flags]
    public enum ValidationStatus
    {
        TimeNotValid = 0x1,
        Revoked = 0x4,
        UnknownCA = 0x100,
        RootNotTrusted = 0x20,
        IncompleteChain = 0x10000,
        Malformed = 0x20000,
        CnNotMatch = 0x40000,
        UnknownError = 0x10000000
    }
}
