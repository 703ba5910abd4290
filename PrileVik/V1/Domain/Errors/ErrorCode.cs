/*
 * Error codes; DataProcess sits apart at 196, outside the small sequential range.
 */
namespace PrileVik.V1.Domain.Errors
{
    public enum ErrorCode
    {
        OK = 0,
        LoadFailed = 1,
        NullValue = 2,
        ServiceNotFound = 3,
        AlreadyInit = 4,
        Busy = 5,
        MultipleGamesOpened = 6,

        DataProcess = 196,
    }
}
