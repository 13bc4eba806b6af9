using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;

using Lormetra.WhatsChanged.Core;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Revit.Services
{
    /// <summary>
    /// Reads the model elements of the host document into Core's capture types: locations in
    /// feet, bounding boxes in millimetres, parameters as display and raw text.
    /// </summary>
    public sealed class DocumentCaptureService
    {
        /// <summary>
        /// Exact millimetres per foot: a box edge at 10 ft is stored as 3048 mm.
        /// </summary>
        private const double FeetToMm = 304.8;
        private readonly FingerprintService _fingerprints = new FingerprintService();

        public DocumentCapture CaptureHost(Document document, WorksharingModelInfo model)
        {
            // An unsaved model or a missing file gives no size and no write time to the
            // fingerprint.
            var file = string.IsNullOrEmpty(document.PathName) ? null : new FileInfo(document.PathName);
            bool onDisk = file is { Exists: true };
            var elements = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .Where(e => e.Category is { CategoryType: CategoryType.Model } && !e.ViewSpecific)
                .Select(e => CaptureElement(document, e))
                .ToList();

            return new DocumentCapture
            {
                DocumentKey = DocumentKey.ForHost(model.ProjectGuid, document.PathName).Value,
                DisplayName = document.Title,
                IsHost = true,
                FileFingerprint = HostFingerprintCalculator.Compute(
                    model.Kind, document.PathName, model.CentralOrCloudPath ?? string.Empty, model.ProjectGuid,
                    onDisk ? file!.Length : null, onDisk ? file!.LastWriteTimeUtc : null),
                Elements = elements
            };
        }

        private ElementCapture CaptureElement(Document document, Element element)
        {
            // Null when the element has no type, which leaves the family and type names empty.
            var type = document.GetElement(element.GetTypeId()) as ElementType;
            var (x, y, z, rotation) = ReadLocation(element);
            // The model bounding box; without one, every box coordinate is stored as 0.
            var box = element.get_BoundingBox(null);
            var parameters = new Dictionary<string, string>(StringComparer.Ordinal);
            var raw = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (Parameter parameter in element.Parameters)
            {
                string name = parameter.Definition.Name;
                // The first parameter with a given name wins, and later ones with the same name
                // are skipped in both dictionaries.
                if (string.IsNullOrEmpty(name) || parameters.ContainsKey(name))
                {
                    continue;
                }

                // Display text is preferred, then the stored string, then an empty string.
                parameters[name] = parameter.AsValueString() ?? parameter.AsString() ?? string.Empty;
                // Invariant culture and the "R" round-trip format make raw values compare the same
                // on any locale.
                raw[name] = parameter.StorageType switch
                {
                    StorageType.Double => parameter.AsDouble().ToString("R", CultureInfo.InvariantCulture),
                    StorageType.Integer => parameter.AsInteger().ToString(CultureInfo.InvariantCulture),
                    StorageType.ElementId => parameter.AsElementId().Value.ToString(CultureInfo.InvariantCulture),
                    _ => parameter.AsString() ?? string.Empty
                };
            }

            var capture = new ElementCapture
            {
                UniqueId = element.UniqueId,
                ElementId = element.Id.Value,
                Category = element.Category?.Name ?? string.Empty,
                FamilyName = type?.FamilyName ?? string.Empty,
                TypeName = type?.Name ?? string.Empty,
                Level = document.GetElement(element.LevelId)?.Name ?? string.Empty,
                Phase = document.GetElement(element.CreatedPhaseId)?.Name ?? string.Empty,
                LocationX = x,
                LocationY = y,
                LocationZ = z,
                Rotation = rotation,
                BBoxMinX = (box?.Min.X ?? 0) * FeetToMm,
                BBoxMinY = (box?.Min.Y ?? 0) * FeetToMm,
                BBoxMinZ = (box?.Min.Z ?? 0) * FeetToMm,
                BBoxMaxX = (box?.Max.X ?? 0) * FeetToMm,
                BBoxMaxY = (box?.Max.Y ?? 0) * FeetToMm,
                BBoxMaxZ = (box?.Max.Z ?? 0) * FeetToMm,
                Parameters = parameters,
                RawParameters = raw,
                DisplayLabel = element.Name
            };
            // Only the display values feed this fingerprint; the raw values do not.
            capture.ParameterFingerprint = _fingerprints.ComputeParameterFingerprint(parameters);
            capture.GeometryFingerprint = _fingerprints.ComputeGeometryFingerprint(
                capture.BBoxMinX, capture.BBoxMinY, capture.BBoxMinZ,
                capture.BBoxMaxX, capture.BBoxMaxY, capture.BBoxMaxZ,
                x, y, z, rotation);
            return capture;
        }

        /// <summary>
        /// A point location gives its point and rotation; a curve its start point and direction
        /// angle in plan; an element without a location the centre of its bounding box.
        /// </summary>
        private static (double X, double Y, double Z, double Rotation) ReadLocation(Element element)
        {
            switch (element.Location)
            {
                case LocationPoint point:
                    return (point.Point.X, point.Point.Y, point.Point.Z, point.Rotation);
                // A location curve with no curve falls through to the bounding box.
                case LocationCurve { Curve: { } curve }:
                    XYZ start = curve.GetEndPoint(0);
                    XYZ end = curve.GetEndPoint(1);
                    // Angle in radians in plan, from -π to π: a start at (0,0) and an end at (0,5)
                    // give π/2.
                    return (start.X, start.Y, start.Z, Math.Atan2(end.Y - start.Y, end.X - start.X));
            }

            var box = element.get_BoundingBox(null);
            // With no box, the location and rotation are all zero.
            return box is null
                ? (0, 0, 0, 0)
                : ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, (box.Min.Z + box.Max.Z) / 2, 0);
        }
    }
}
