using System.Collections.Generic;
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Диагностика Crop Region: элемент скрыт обрезкой вида, которая показывает только часть доступной геометрии.
/// </summary>
public sealed class CropRegionReason : HiddenReasonCheck
{
    /// <summary>
    /// Проверяет видимость элемента относительно активной области обрезки вида.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        if (!view.CropBoxActive)
            return null;

        var cropBox = view.CropBox;
        var viewTransform = cropBox.Transform.Inverse;
        // The view-independent box is used so an element outside the crop still has a box to test.
        var boundingBox = element.get_BoundingBox(null);
        if (boundingBox is not null)
        {
            // Any overlap of the projected extent with the crop counts as visible; only an element
            // wholly outside is reported.
            bool intersectsCrop = IntersectsCropBox(GetBoundingBoxPoints(boundingBox), viewTransform, cropBox);
            return intersectsCrop ? null : CreateResult(isRussian);
        }

        XYZ? referencePoint = null;
        // Without a box, a point location or a placed view origin serves as a single reference
        // point; lacking both, nothing is reported.
        if (element.Location is LocationPoint point)
            referencePoint = point.Point;
        else if (element is View placedView)
        {
            try
            {
                referencePoint = placedView.Origin;
            }
            catch
            {
                // Некоторые размещаемые виды не предоставляют origin непосредственно в активном viewport.
            }
        }

        if (referencePoint is null)
            return null;

        var transformedPoint = viewTransform.OfPoint(referencePoint);
        // Here the edge itself counts as inside, unlike the strict test in the annotation crop
        // check.
        bool outside =
            transformedPoint.X < cropBox.Min.X ||
            transformedPoint.X > cropBox.Max.X ||
            transformedPoint.Y < cropBox.Min.Y ||
            transformedPoint.Y > cropBox.Max.Y;
        return outside ? CreateResult(isRussian) : null;
    }

    /// <summary>
    /// Проверяет, что plan-проекция элемента пересекает crop box активного вида.
    /// </summary>
    /// <param name="points">Точки bounding box элемента в model space.</param>
    /// <param name="transform">Преобразование модели в локальные координаты вида.</param>
    /// <param name="cropBox">Crop box активного вида.</param>
    private static bool IntersectsCropBox(
        IEnumerable<XYZ> points,
        Transform transform,
        BoundingBoxXYZ cropBox)
    {
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;

        foreach (var point in points)
        {
            var local = transform.OfPoint(point);
            if (local.X < minX) minX = local.X;
            if (local.Y < minY) minY = local.Y;
            if (local.X > maxX) maxX = local.X;
            if (local.Y > maxY) maxY = local.Y;
        }

        // Separating-axis test on X and Y only; the crop box Z range is not compared.
        bool outsideX = maxX < cropBox.Min.X || minX > cropBox.Max.X;
        bool outsideY = maxY < cropBox.Min.Y || minY > cropBox.Max.Y;
        return !outsideX && !outsideY;
    }

    /// <summary>
    /// Возвращает модельные точки всех восьми углов bounding box.
    /// </summary>
    /// <param name="box">Bounding box элемента.</param>
    private static IEnumerable<XYZ> GetBoundingBoxPoints(BoundingBoxXYZ box)
    {
        var min = box.Min;
        var max = box.Max;
        var transform = box.Transform;

        yield return transform.OfPoint(new XYZ(min.X, min.Y, min.Z));
        yield return transform.OfPoint(new XYZ(max.X, min.Y, min.Z));
        yield return transform.OfPoint(new XYZ(min.X, max.Y, min.Z));
        yield return transform.OfPoint(new XYZ(max.X, max.Y, min.Z));
        yield return transform.OfPoint(new XYZ(min.X, min.Y, max.Z));
        yield return transform.OfPoint(new XYZ(max.X, min.Y, max.Z));
        yield return transform.OfPoint(new XYZ(min.X, max.Y, max.Z));
        yield return transform.OfPoint(new XYZ(max.X, max.Y, max.Z));
    }

    /// <summary>
    /// Создает отдельный результат для видимости, обрезанной активной областью вида.
    /// </summary>
    /// <param name="isRussian">Русская локализация отчета.</param>
    private static HiddenReasonResult CreateResult(bool isRussian) =>
        HiddenReasonResult.Create(
            HiddenReason.CropRegion,
            StringTable.StringResource76(),
            StringTable.StringResource77(),
            StringTable.StringResource78(),
            StringTable.StringResource79(),
            isRussian);
}
