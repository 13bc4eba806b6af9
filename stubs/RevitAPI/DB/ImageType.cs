// Stand-in for the CAD host's API (Autodesk.Revit.DB.ImageType): an image loaded into the model,
// kept as its source path ("path") in the element's state; the picture itself is not read.
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public enum ImageTypeSource { Import, Link }

public class ImageTypeOptions
{
    public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource sourceType)
    {
        Path = path;
        UseRelativePath = useRelativePath;
        SourceType = sourceType;
    }

    public string Path { get; }
    public bool UseRelativePath { get; }
    public ImageTypeSource SourceType { get; }
}

public class ImageType : ElementType
{
    internal ImageType(Document document, JsonObject data) : base(document, data) { }

    public string Path => Model.Str(Data, "path") ?? string.Empty;

    public static ImageType Create(Document document, ImageTypeOptions options) =>
        (ImageType)document.Create(new JsonObject
        {
            ["class"] = "ImageType",
            ["name"] = System.IO.Path.GetFileName(options.Path),
            ["path"] = options.Path,
        });
}
