/*
 * Severity levels for log messages, with implicit values running from 0 (Debug) to 3 (Fatal).
 */
namespace WcfDataService.Code
{
    enum ELogMessageType
    {
        Debug,
        Info,
        Error,
        Fatal
    }
}
