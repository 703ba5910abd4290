/*
 * Message and command kinds, each starting at Unknown, which is 0.
 */
namespace PrileVik.Modules.Message
{
    public enum MessageType
    {
        Unknown = 0,
        Command,
    };
    public enum MessageCommandType
    {
        Unknown = 0,
        InitUpdateMode,
    }
}
