using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Serilog;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Диагностика Annotation Crop: элемент скрыт, потому что выходит за область обрезки только
/// annotation crop, а не стандартной обрезки вида. Геометрия элементов никогда не изменяется.
/// </summary>
public sealed class AnnotationCropReason : HiddenReasonCheck
{
    /// <summary>
    /// Serilog logger used only for Debug traces explaining why a check bailed out or what bounds
    /// were compared.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Создает правило annotation crop с логгером Serilog.
    /// </summary>
    /// <param name="logger">Логгер для диагностики.</param>
    public AnnotationCropReason(ILogger logger) => _logger = logger;

    /// <summary>
    /// Проверяет видимость элемента по контуру annotation crop.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        // Only annotation-category elements are judged here; model elements are left to the crop
        // region check, so both never report on the same element.
        if (element.Category is not { CategoryType: CategoryType.Annotation })
            return null;

        // Annotation crop only applies while the ordinary crop box is active, so an inactive crop
        // box means this rule has nothing to say.
        if (!view.CropBoxActive)
        {
            _logger.Debug(StringTable.StringResource51(), view.Name);
            return null;
        }

        // The built-in parameter must read exactly 1; a missing parameter or any other value is
        // treated as annotation crop being off.
        var visibilityParameter = view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
        if (visibilityParameter is null || visibilityParameter.AsInteger() != 1)
        {
            _logger.Debug(StringTable.StringResource52(), visibilityParameter?.AsInteger());
            return null;
        }

        var cropShapeManager = view.GetCropRegionShapeManager();
        // Views that cannot carry an annotation crop would make the shape and offset reads below
        // meaningless, so they are rejected first.
        if (cropShapeManager is not { CanHaveAnnotationCrop: true })
        {
            _logger.Debug(StringTable.StringResource53());
            return null;
        }

        // The crop box transform maps view-local to model coordinates; its inverse brings model
        // points into the same local X/Y frame as the crop box Min/Max.
        var transform = view.CropBox.Transform.Inverse;
        // The real crop shape is preferred; the rectangle built from crop box plus scaled offsets
        // is the fallback when Revit returns no shape or throws.
        var clipBounds = TryGetCropShapeBounds(cropShapeManager, transform)
            ?? GetAnnotationCropBounds(cropShapeManager, view.CropBox, view.Scale);

        // An empty point list means no bounding box and no usable tag/text geometry, so the
        // element cannot be judged and no reason is reported.
        var points = TryGetElementCorePoints(element, view, out string source);
        if (points.Count == 0)
        {
            _logger.Debug(StringTable.StringResource54(), element.Id);
            return null;
        }

        // Only X and Y of the local frame are compared; depth along the view direction is ignored.
        var elementBounds = ExtentRect.FromPoints(points, transform);
        // Strict inequalities: an element touching the clip edge exactly counts as outside and is
        // reported as cropped.
        bool isInside =
            elementBounds.MinX > clipBounds.MinX &&
            elementBounds.MaxX < clipBounds.MaxX &&
            elementBounds.MinY > clipBounds.MinY &&
            elementBounds.MaxY < clipBounds.MaxY;
        _logger.Debug(
            StringTable.StringResource55(),
            element.Id,
            source,
            elementBounds.MinX,
            elementBounds.MaxX,
            elementBounds.MinY,
            elementBounds.MaxY,
            clipBounds.MinX,
            clipBounds.MaxX,
            clipBounds.MinY,
            clipBounds.MaxY,
            isInside);

        if (isInside)
            return null;

        return HiddenReasonResult.Create(
            HiddenReason.AnnotationCrop,
            StringTable.StringResource56(),
            StringTable.StringResource57(),
            StringTable.StringResource58(),
            StringTable.StringResource59(),
            isRussian);
    }

    /// <summary>
    /// Возвращает границы annotation crop из кривых Revit API или <see langword="null"/>, если Revit их не вернул.
    /// </summary>
    /// <param name="cropShapeManager">API-менеджер crop shape активного вида.</param>
    /// <param name="transform">Обратный transform crop box для расчета границ в локальных координатах вида.</param>
    /// <returns>Локальные границы shape annotation crop или <see langword="null"/>.</returns>
    private ExtentRect? TryGetCropShapeBounds(
        ViewCropRegionShapeManager cropShapeManager,
        Transform transform)
    {
        // Any API failure while reading the shape falls back to the offset rectangle instead of
        // aborting the whole check.
        try
        {
            var curveLoop = cropShapeManager.GetAnnotationCropShape();
            if (curveLoop is null)
                return null;

            var points = new List<XYZ>();
            // Arcs and splines are tessellated so the extent covers their bulge, not just their
            // endpoints.
            foreach (Curve curve in curveLoop)
                points.AddRange(curve.Tessellate());

            return points.Count == 0
                ? null
                : ExtentRect.FromPoints(points, transform);
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, StringTable.StringResource60());
            return null;
        }
    }

    /// <summary>
    /// Рассчитывает прямоугольный annotation crop как crop box + signed View.Scale * offsets Revit API.
    /// </summary>
    /// <param name="cropShapeManager">API-менеджер crop shape активного вида.</param>
    /// <param name="cropBox">Локальный crop box активного вида.</param>
    /// <param name="viewScale">Текущий масштаб вида.</param>
    /// <returns>Границы annotation crop в координатах crop box.</returns>
    private static ExtentRect GetAnnotationCropBounds(
        ViewCropRegionShapeManager cropShapeManager,
        BoundingBoxXYZ cropBox,
        int viewScale)
    {
        // Offsets are paper-space lengths, so they are multiplied by the scale to reach model
        // units; e.g. 0.01 ft at 1:100 widens the box by 1 ft. A scale below 1 is clamped to 1.
        double scale = Math.Max(1, viewScale);
        return new ExtentRect(
            cropBox.Min.X - cropShapeManager.LeftAnnotationCropOffset * scale,
            cropBox.Min.Y - cropShapeManager.BottomAnnotationCropOffset * scale,
            cropBox.Max.X + cropShapeManager.RightAnnotationCropOffset * scale,
            cropBox.Max.Y + cropShapeManager.TopAnnotationCropOffset * scale);
    }

    /// <summary>
    /// Получает опорные точки элемента: углы bounding box или, если его нет, head, leader и габарит текста.
    /// </summary>
    /// <param name="element">Проверяемый аннотационный элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="source">Источник точек.</param>
    /// <returns>Точки модели для сравнения с границами crop.</returns>
    private List<XYZ> TryGetElementCorePoints(Element element, View view, out string source)
    {
        // Order matters: view-specific box first, then a box read with annotation crop temporarily
        // off, then the view-independent box, then per-type points.
        var boundingBox = element.get_BoundingBox(view);
        source = StringTable.StringResource61();
        if (boundingBox is null)
        {
            // An element already clipped by annotation crop may have no box in this view, so the
            // crop is disabled in a rolled-back transaction to measure it.
            boundingBox = TryGetBoundingBoxByTransientVisibility(element, view);
            source = StringTable.StringResource62();
        }

        if (boundingBox is null)
        {
            boundingBox = element.get_BoundingBox(null);
            source = StringTable.StringResource63();
        }

        if (boundingBox is not null)
            return GetBoundingBoxPoints(boundingBox);

        var points = new List<XYZ>();
        switch (element)
        {
            case IndependentTag tag:
                source = StringTable.StringResource64();
                // For independent tags the head and leader points are returned even if empty; the
                // default path returns whatever was collected, possibly nothing.
                AddPoint(points, TryGetValue(() => tag.TagHeadPosition));
                AddTagLeaderCorePoints(points, tag);
                return points;
            case SpatialElementTag spatialTag:
                source = StringTable.StringResource65();
                AddPoint(points, TryGetValue(() => spatialTag.TagHeadPosition));
                break;
            case TextElement text:
                source = StringTable.StringResource66();
                // Text is measured from its insertion point and rectangle because its size on
                // sheet depends on view scale.
                AddRectanglePoints(points, text, view.Scale);
                return points;
            default:
                source = StringTable.StringResource67();
                break;
        }

        return points;
    }

    /// <summary>
    /// Временно отключает annotation crop вида в откатываемой транзакции и читает bounding box элемента.
    /// </summary>
    /// <param name="element">Аннотационный элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <returns>Bounding box элемента; все изменения транзакции откатываются.</returns>
    private BoundingBoxXYZ? TryGetBoundingBoxByTransientVisibility(Element element, View view)
    {
        var document = view.Document;
        // A transaction cannot be opened on a read-only document or while another transaction is
        // already open, so both cases skip the transient measurement.
        if (document.IsReadOnly || document.IsModifiable)
            return null;

        try
        {
            // A view owned by another user cannot be edited in a workshared file; any error while
            // asking ownership also abandons the attempt.
            if (document.IsWorkshared &&
                WorksharingUtils.GetCheckoutStatus(document, view.Id) == CheckoutStatus.OwnedByOtherUser)
                return null;
        }
        catch
        {
            return null;
        }

        using var transaction = new Transaction(document, StringTable.StringResource68());
        try
        {
            if (transaction.Start() != TransactionStatus.Started)
                return null;

            var annotationCropParameter = view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
            // A read-only parameter or a failed Set leaves nothing to measure; the finally block
            // still rolls the transaction back.
            if (annotationCropParameter is null || annotationCropParameter.IsReadOnly || !annotationCropParameter.Set(0))
                return null;

            // Regenerate is required so the bounding box reflects the crop change before it is
            // read.
            document.Regenerate();
            return element.get_BoundingBox(view);
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, StringTable.StringResource69(), element.Id);
            return null;
        }
        finally
        {
            // Every started transaction is rolled back, including on success, so the document is
            // never left modified.
            if (transaction.HasStarted() && !transaction.HasEnded())
                transaction.RollBack();
        }
    }

    /// <summary>
    /// Добавляет изломы и концы leader независимой марки.
    /// </summary>
    /// <param name="points">Коллекция проверяемых точек.</param>
    /// <param name="tag">Независимая марка.</param>
    private static void AddTagLeaderCorePoints(List<XYZ> points, IndependentTag tag)
    {
        bool hasLeader = false;
        try
        {
            hasLeader = tag.HasLeader;
        }
        catch
        {
            // Any failure reading leader state simply adds no leader points; the head point
            // already collected stays.
            return;
        }

        if (!hasLeader)
            return;

        IList<Reference> references;
        try
        {
            references = tag.GetTaggedReferences();
        }
        catch
        {
            return;
        }

        // With a free end the leader end point is read; otherwise the leader ends on the tagged
        // element, whose box centre is used instead.
        bool hasFreeLeaderEnd = TryGetNullableValue(() => tag.LeaderEndCondition == LeaderEndCondition.Free)
            .GetValueOrDefault();

        foreach (var reference in references)
        {
            if (TryGetNullableValue(() => tag.HasLeaderElbow(reference)).GetValueOrDefault())
                AddPoint(points, TryGetValue(() => tag.GetLeaderElbow(reference)));

            if (hasFreeLeaderEnd)
            {
                AddPoint(points, TryGetValue(() => tag.GetLeaderEnd(reference)));
            }
            else if (tag.Document.GetElement(reference.ElementId)?.get_BoundingBox(null) is { } target)
            {
                // The centre is taken in the box's local frame and then mapped to model space by
                // the box transform.
                points.Add(target.Transform.OfPoint((target.Min + target.Max) / 2.0));
            }
        }
    }

    /// <summary>
    /// Добавляет точку вставки текстового элемента и углы его прямоугольника с учетом масштаба вида.
    /// </summary>
    /// <param name="points">Коллекция проверяемых точек.</param>
    /// <param name="text">Текстовый элемент.</param>
    /// <param name="viewScale">Текущий масштаб вида.</param>
    private static void AddRectanglePoints(List<XYZ> points, TextElement text, int viewScale)
    {
        var origin = TryGetValue(() => text.Coord);
        if (origin is null)
            return;

        points.Add(origin);
        var right = TryGetValue(() => text.BaseDirection);
        var up = TryGetValue(() => text.UpDirection);
        var width = TryGetNullableValue(() => text.Width);
        var height = TryGetNullableValue(() => text.Height);
        // Without direction or size only the insertion point remains in the list.
        if (right is null || up is null || width is null || height is null)
            return;

        double scale = Math.Max(1, viewScale);
        var widthOffset = right * (width.Value * scale);
        // Height runs downward from the insertion point, so the up vector is negated; width and
        // height are multiplied by scale to reach model units.
        var heightOffset = up * (-height.Value * scale);
        points.Add(origin + widthOffset);
        points.Add(origin + heightOffset);
        points.Add(origin + widthOffset + heightOffset);
    }

    /// <summary>
    /// Получает 8 углов model-space bounding box.
    /// </summary>
    /// <param name="box">Bounding box.</param>
    private static List<XYZ> GetBoundingBoxPoints(BoundingBoxXYZ box)
    {
        var min = box.Min;
        var max = box.Max;
        var transform = box.Transform;
        // All eight corners are transformed because a rotated box transform can move any corner to
        // the extreme of the view-local extent.
        return
        [
            transform.OfPoint(new XYZ(min.X, min.Y, min.Z)),
            transform.OfPoint(new XYZ(max.X, min.Y, min.Z)),
            transform.OfPoint(new XYZ(min.X, max.Y, min.Z)),
            transform.OfPoint(new XYZ(max.X, max.Y, min.Z)),
            transform.OfPoint(new XYZ(min.X, min.Y, max.Z)),
            transform.OfPoint(new XYZ(max.X, min.Y, max.Z)),
            transform.OfPoint(new XYZ(min.X, max.Y, max.Z)),
            transform.OfPoint(new XYZ(max.X, max.Y, max.Z))
        ];
    }

    /// <summary>
    /// Добавляет одну модельную точку, если ее удалось считать из Revit API.
    /// </summary>
    /// <param name="points">Коллекция проверяемых точек.</param>
    /// <param name="point">Модельная точка.</param>
    private static void AddPoint(List<XYZ> points, XYZ? point)
    {
        if (point is not null)
            points.Add(point);
    }

    /// <summary>
    /// Безопасно читает только локальные свойства Revit API; ошибки защищают диагностику.
    /// </summary>
    /// <typeparam name="TValue">Тип значения.</typeparam>
    /// <param name="getter">Чтение свойства API.</param>
    private static TValue? TryGetValue<TValue>(Func<TValue> getter)
        where TValue : class
    {
        // Any exception from the getter becomes null so one unreadable property does not stop the
        // diagnosis.
        try
        {
            return getter();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Безопасно читает значимое свойство Revit API.
    /// </summary>
    /// <typeparam name="TValue">Тип значения.</typeparam>
    /// <param name="getter">Чтение свойства.</param>
    private static TValue? TryGetNullableValue<TValue>(Func<TValue> getter)
        where TValue : struct
    {
        try
        {
            return getter();
        }
        catch
        {
            return null;
        }
    }

    private readonly struct ExtentRect
    {
        public ExtentRect(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }

        /// <summary>
        /// An empty sequence leaves min at double.MaxValue and max at double.MinValue; callers
        /// check for empty point lists before calling.
        /// </summary>
        public static ExtentRect FromPoints(IEnumerable<XYZ> points, Transform transform)
        {
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            foreach (var point in points)
            {
                var local = transform.OfPoint(point);
                minX = Math.Min(minX, local.X);
                maxX = Math.Max(maxX, local.X);
                minY = Math.Min(minY, local.Y);
                maxY = Math.Max(maxY, local.Y);
            }

            return new ExtentRect(minX, minY, maxX, maxY);
        }
    }
}
