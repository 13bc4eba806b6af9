/*
 * Enumerates the two languages for RAL color names, English and Russian.
 */
namespace Lormetra.Segments.Core;

public enum RalNameLanguage
{
    English,
    Russian,
}
