using System.Linq;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    /// <summary>
    /// The image element of a segment picture in a document: the one already loaded from the path,
    /// else a new one; no picture gives no element.
    /// </summary>
    internal sealed class ImageTypeResolver
    {
        private readonly Document _document;

        public ImageTypeResolver(Document document)
        {
            _document = document;
        }

        public ElementId Resolve(string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                return ElementId.InvalidElementId;
            }

            ImageType existing = new FilteredElementCollector(_document).OfClass(typeof(ImageType)).Cast<ImageType>()
                .FirstOrDefault(image => string.Equals(image.Path, imagePath, System.StringComparison.OrdinalIgnoreCase));
            return existing?.Id ?? ImageType.Create(_document, new ImageTypeOptions(imagePath, false, ImageTypeSource.Import)).Id;
        }
    }
}
