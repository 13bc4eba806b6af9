/*
 * Computes where the hub window goes and how big it may be without touching WPF, so the rules can
 * be exercised outside Revit. CreateDefaultPosition places a window of a given size at the
 * top-right of a monitor. TryCreate rejects unusable saved bounds, fits their size to the screen,
 * then passes them to ClampPosition, which keeps at least 100 units of the window on screen and
 * its bottom clear of a 48-unit margin. HubWindowLayout is an immutable result carrying these
 * bounds plus the chosen section; its CreateDefault fills it from CreateDefaultPosition with the
 * default size.
 */
using System;

namespace Lormetra.Segments.UI.Hub;

/// <summary>
/// Regras puras de geometria da janela do hub.
///
/// O código WPF continua responsável por medir e posicionar a janela. Este utilitário contém as decisões
/// que podem ser testadas fora do Revit: tamanho mínimo, posição padrão no monitor e clamp para não
/// permitir uma janela impraticável ou fora de todas as telas.
/// </summary>
public static class HubWindowBounds
{
    /// <summary>
    /// Sizes and margins share the units of the screen coordinates passed in; nothing here converts
    /// between units.
    /// </summary>
    public const double DefaultWidth = 920;
    public const double DefaultHeight = 720;
    public const double MinWidth = 920;
    public const double MinHeight = 600;

    /// <summary>Área visível mínima na horizontal entre a janela e o monitor, evitando janelas totalmente fora da tela.</summary>
    public const double MinVisibleWidth = 100;

    /// <summary>Área visível mínima na vertical entre a janela e o monitor, evitando janelas totalmente fora da tela.</summary>
    public const double MinVisibleHeight = 100;

    public const double DefaultTopMargin = 16;
    public const double DefaultRightMargin = 20;
    /// <summary>
    /// Both the default placement and ClampPosition keep the window's lower edge at least this far
    /// above the screen bottom.
    /// </summary>
    public const double BottomSafeMargin = 48;

    public static (double Left, double Top) CreateDefaultPosition(
        double screenLeft,
        double screenTop,
        double screenWidth,
        double screenHeight,
        double width,
        double height)
    {
        // Right-aligns the window 20 units from the screen's right edge; for a 0,0 1920x1080
        // screen and a 920x720 window this gives left 980 and top 16.
        double left = screenLeft + screenWidth - width - DefaultRightMargin;
        double top = screenTop + DefaultTopMargin;

        // A window wider than the screen less the margin would start left of the screen, so it is
        // pinned to the screen's left edge.
        if (left < screenLeft)
        {
            left = screenLeft;
        }

        // If the window would reach into the bottom margin it is moved up: height 1020 on a 1080
        // screen gives 16+1020 > 1032, so top becomes (1080-1020-48)/2 = 6, or 0 when the window
        // is taller than the screen less the margin.
        if (top + height > screenTop + screenHeight - BottomSafeMargin)
        {
            top = screenTop + Math.Max(0, screenHeight - height - BottomSafeMargin) / 2;
        }

        return (left, top);
    }

    public static bool TryCreate(
        double? left,
        double? top,
        double? width,
        double? height,
        double screenLeft,
        double screenTop,
        double screenWidth,
        double screenHeight,
        out double clampedLeft,
        out double clampedTop,
        out double clampedWidth,
        out double clampedHeight)
    {
        clampedLeft = 0;
        clampedTop = 0;
        clampedWidth = DefaultWidth;
        clampedHeight = DefaultHeight;

        // Any missing, NaN or infinite value, or a size of zero or less, rejects the saved bounds;
        // the outs then keep position 0,0 and the default size.
        if (!left.HasValue || double.IsNaN(left.Value) || double.IsInfinity(left.Value) ||
            !top.HasValue || double.IsNaN(top.Value) || double.IsInfinity(top.Value) ||
            !width.HasValue || width.Value <= 0 || double.IsNaN(width.Value) || double.IsInfinity(width.Value) ||
            !height.HasValue || height.Value <= 0 || double.IsNaN(height.Value) || double.IsInfinity(height.Value))
        {
            return false;
        }

        // The Max keeps each range valid on screens smaller than the minimum; for example a saved
        // width of 1500 on a 1280 screen becomes 1280. Position is clamped afterwards because its
        // limits depend on the final size.
        clampedWidth = Clamp(width.Value, DefaultWidth, Math.Max(DefaultWidth, screenWidth));
        clampedHeight = Clamp(height.Value, MinHeight, Math.Max(MinHeight, screenHeight));
        (clampedLeft, clampedTop) = ClampPosition(
            left.Value,
            top.Value,
            clampedWidth,
            clampedHeight,
            screenLeft,
            screenTop,
            screenWidth,
            screenHeight);

        return true;
    }

    public static (double Left, double Top) ClampPosition(
        double left,
        double top,
        double width,
        double height,
        double screenLeft,
        double screenTop,
        double screenWidth,
        double screenHeight)
    {
        double screenRight = screenLeft + screenWidth;
        double screenBottom = screenTop + screenHeight;
        // Left ranges from leaving 100 units visible at the screen's left edge to leaving 100
        // visible at its right; top may not go above the screen nor push the bottom into the
        // 48-unit margin.
        double minLeft = screenLeft - width + MinVisibleWidth;
        double maxLeft = screenRight - MinVisibleWidth;
        double minTop = screenTop;
        double maxTop = screenBottom - height - BottomSafeMargin;

        // The horizontal range is empty only when screen width plus window width is under 200; the
        // window is then centred.
        left = minLeft > maxLeft
            ? screenLeft + (screenWidth - width) / 2
            : Clamp(left, minLeft, maxLeft);

        // A window taller than the screen less 48 has maxTop below minTop and is centred, so
        // height 1050 on a 1080 screen gets top 15.
        top = minTop > maxTop
            ? screenTop + (screenHeight - height) / 2
            : Clamp(top, minTop, maxTop);

        return (left, top);
    }

    /// <summary>
    /// Min is tested first, so crossed bounds would yield min; every caller here passes min no
    /// greater than max.
    /// </summary>
    private static double Clamp(double value, double min, double max)
    {
        return value < min ? min : (value > max ? max : value);
    }
}

public sealed class HubWindowLayout
{
    public HubWindowLayout(
        double left,
        double top,
        double width,
        double height,
        HubSection section,
        bool hasSavedBounds)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
        Section = section;
        HasSavedBounds = hasSavedBounds;
    }

    public double Left { get; }

    public double Top { get; }

    public double Width { get; }

    public double Height { get; }

    public HubSection Section { get; }

    public bool HasSavedBounds { get; }

    /// <summary>
    /// Uses the default size instead of any saved one, which is why HasSavedBounds is false.
    /// </summary>
    public static HubWindowLayout CreateDefault(
        double screenLeft,
        double screenTop,
        double screenWidth,
        double screenHeight,
        HubSection section = HubSection.Catalog)
    {
        (double left, double top) = HubWindowBounds.CreateDefaultPosition(
            screenLeft,
            screenTop,
            screenWidth,
            screenHeight,
            HubWindowBounds.DefaultWidth,
            HubWindowBounds.DefaultHeight);

        return new HubWindowLayout(
            left,
            top,
            HubWindowBounds.DefaultWidth,
            HubWindowBounds.DefaultHeight,
            section,
            false);
    }
}
