/*
 * Turns a segment color and a transparency into a Revit material id. A material is reused when its
 * name, built from the red, green and blue channels and the clamped transparency, matches an
 * existing material exactly; otherwise one is created with those settings.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain.ValueObjects;
using Resources;

namespace App.Updates
{
    /// <summary>
    /// Creates and reuses materials based on colors.
    /// </summary>
    internal sealed class MaterialProvider
    {
        private readonly Document _document;

        public MaterialProvider(Document document)
        {
            _document = document ?? throw new ArgumentNullException(StringTable.CachedText023());
        }

        public ElementId GetOrCreateMaterial(SegmentColor color, int transparency)
        {
            // Clamps to the 0..100 range Revit accepts for material transparency: 150 becomes 100
            // and -5 becomes 0, so both name and material use the clamped value.
            var clampedTransparency = Math.Max(0, Math.Min(100, transparency));
            var materialName = string.Format(StringTable.CachedText024(), color.R, color.G, color.B, clampedTransparency);

            // Scans every material in the document and takes the first one whose name matches
            // exactly, so equal inputs share one material.
            var existing = new FilteredElementCollector(_document)
                .OfClass(typeof(Material))
                .Cast<Material>()
                .FirstOrDefault(m => m.Name == materialName);

            if (existing != null)
            {
                return existing.Id;
            }

            // Creating a material changes the document, so Revit requires an open transaction
            // around this call.
            var materialId = Material.Create(_document, materialName);
            var material = (Material)_document.GetElement(materialId);
            material.Color = new Autodesk.Revit.DB.Color(color.R, color.G, color.B);
            material.Transparency = clampedTransparency;
            // Shaded views then show the Color set above rather than the render appearance.
            material.UseRenderAppearanceForShading = false;

            return materialId;
        }
    }
}
