/*
 * Log levels with implicit values rising from None 0 to Debug 5.
 */
namespace PrileVik.V2
{
    public enum LogLevel
    {
        None,
        Error,
        Warn,
        Info,
        Verbose,
        Debug
    }
}
