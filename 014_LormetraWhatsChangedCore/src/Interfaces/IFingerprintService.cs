/*
 * Contract for turning element data into fingerprint strings: a parameter set, given either as
 * name/value pairs or as a dictionary, and a geometry made of bounding-box corners, a location
 * point and a rotation.
 */
using System.Collections.Generic;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    public interface IFingerprintService
    {
        string ComputeParameterFingerprint(IEnumerable<(string name, string value)> parameters);

        string ComputeParameterFingerprint(IReadOnlyDictionary<string, string> parameters);

        string ComputeGeometryFingerprint(
            double minX, double minY, double minZ,
            double maxX, double maxY, double maxZ,
            double locX, double locY, double locZ,
            double rotation);
    }
}
