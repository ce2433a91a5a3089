// Stand-in for Rebex.Security.Certificates.ValidationResult (paid Rebex.Common).
namespace Rebex.Security.Certificates
{
    public class ValidationResult
    {
        internal ValidationResult(ValidationStatus status, long errorCode)
        {
            Status = status;
            ErrorCode = errorCode;
        }

        public bool Valid => Status == 0;

        public ValidationStatus Status { get; }

        /// <summary>
        /// The platform's chain status bits that map to no named status (with UnknownError).
        /// </summary>
        public long ErrorCode { get; }
    }
}
