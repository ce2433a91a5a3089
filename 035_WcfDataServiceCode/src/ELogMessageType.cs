/*
 * Four log message kinds, Debug through Fatal, numbered zero to three.
 */
namespace WcfDataService.Code
{
    internal enum ELogMessageType
    {
        Debug,
        Info,
        Error,
        Fatal
    }
}
