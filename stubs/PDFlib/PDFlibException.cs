// Stand-in for PDFlib_dotnet.PDFlibException (the error PDFlib throws), with PDFlib's error
// number and the name of the API call that failed.
using System;

namespace PDFlib_dotnet
{
    public class PDFlibException : Exception
    {
        public PDFlibException(string message) : base(message)
        {
        }

        public PDFlibException(int errnum, string apiname, string errmsg) : base(errmsg)
        {
            ErrNum = errnum;
            ApiName = apiname;
        }

        public int ErrNum { get; }

        public string ApiName { get; }

        public string get_errmsg()
        {
            return Message;
        }

        public int get_errnum()
        {
            return ErrNum;
        }

        public string get_apiname()
        {
            return ApiName;
        }
    }
}
