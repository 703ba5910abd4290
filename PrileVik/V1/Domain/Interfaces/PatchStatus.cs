/*
 * Patch statuses numbered 0 to 5; NotLoaded, being 0, is the default value.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public enum PatchStatus
    {
        NotLoaded = 0,
        Ok = 1,
        XmlError = 2,
        GameNotFound = 3,
        AuthError = 4,
        UnknownError = 5
    }
}
