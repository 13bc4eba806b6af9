/*
 * Enumerates the two length unit systems, metric and imperial.
 */
namespace Lormetra.Segments.Core;

public enum LengthUnitSystem
{
    Metric,
    Imperial
}
