using System;

using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    /// <summary>Boundary curves of a face.</summary>
    public sealed class FaceCurveReader
    {
        /// <summary>Curves of every edge in every loop of the face.</summary>
        public IReadOnlyList<Curve> GetEdgeCurves(Face logicalFace)
        {
            // Curves from every loop, outer and inner, are returned in one flat list, with no
            // marker between loops.
            if (logicalFace == null) throw new ArgumentNullException(nameof(logicalFace));

            List<Curve> curves = new List<Curve>();
            foreach (EdgeArray loop in logicalFace.EdgeLoops)
            {
                foreach (Edge edge in loop)
                    curves.Add(edge.AsCurve());
            }
            return curves;
        }
    }
}
