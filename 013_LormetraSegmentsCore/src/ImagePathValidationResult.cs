/*
 * Enumerates the three results of checking an image path: valid, bad format, or file not found.
 */
namespace Lormetra.Segments.Core
{
    public enum ImagePathValidationResult
    {
        Valid,
        InvalidFormat,
        FileNotFound
    }
}
