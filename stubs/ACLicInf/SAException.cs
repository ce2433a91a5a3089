using System;

// Stand-in for Galtarix.SAL.Inf.SAException of the licence-server interface library: a licence
// error raised by a module, with its error number.
namespace Galtarix.SAL.Inf
{
    [Serializable]
    public class SAException : Exception
    {
        public SAException(string moduleId, int errorCode, string message, string details, Exception innerException)
            : base(message, innerException)
        {
            ModuleId = moduleId;
            ErrorCode = errorCode;
            Details = details;
        }

        public string ModuleId { get; private set; }

        public int ErrorCode { get; private set; }

        public string Details { get; private set; }

        /// <summary>
        /// The message preceded by the module and the error number, e.g. "[RALNETOR_Listener #3] ...".
        /// </summary>
        public string MessageWithNumber
        {
            get { return string.Format("[{0} #{1}] {2}", ModuleId, ErrorCode, Message); }
        }
    }
}
