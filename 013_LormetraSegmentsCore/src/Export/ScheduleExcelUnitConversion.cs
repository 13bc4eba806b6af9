/*
 * Converts lengths in feet into the units Excel sizing uses: points for row heights and fonts,
 * characters for column widths, and pixels. Every method is stateless. Row height, column width,
 * wrapped height and font size are clamped to a floor, so zero or tiny inputs still give a usable
 * size.
 */
using System;

namespace Lormetra.Segments.Core.Export;

/// <summary>
/// Конвертация геометрических размеров из футов
/// в единицы, которые ожидает Excel: высота строки/ширина колонки в точках и символах.
/// </summary>
public static class ScheduleExcelUnitConversion
{
	/// <summary>
	/// 12 inches × 72 points per inch gives 864.
	/// </summary>
	private const double PointsPerFoot = 864.0;
	/// <summary>
	/// 96 pixels per 72 points.
	/// </summary>
	private const double PixelsPerPoint = 4.0 / 3.0;
	private const double PixelsPerExcelColumnChar = 7.0;
	private const double ExcelColumnCharPixelPadding = 5.0;
	private const double MinExcelColumnWidthChars = 2.0;
	private const double MinExcelRowHeightPoints = 12.0;

	public static double ToExcelRowHeightPoints(double heightInFeet)
	{
		var points = heightInFeet * PointsPerFoot;
		// Example: 0.01 ft gives 8.64 pt, which is clamped up to 12.
		return points > MinExcelRowHeightPoints ? points : MinExcelRowHeightPoints;
	}

	public static double ToExcelColumnWidthChars(double widthInFeet)
	{
		var widthPixels = widthInFeet * PointsPerFoot * PixelsPerPoint;
		// Example: 0.1 ft gives 86.4 pt, then 115.2 px, then (115.2 − 5) / 7 ≈ 15.74 chars.
		var widthChars = (widthPixels - ExcelColumnCharPixelPadding) / PixelsPerExcelColumnChar;
		return widthChars > MinExcelColumnWidthChars ? widthChars : MinExcelColumnWidthChars;
	}

	public static double ToPixels(double lengthInFeet) => lengthInFeet * PointsPerFoot * PixelsPerPoint;

	/// <summary>
	/// Negative points are treated as 0 before the pixel value is rounded.
	/// </summary>
	public static int PointsToPixels(double points) => (int)Math.Round(Math.Max(0.0, points) * PixelsPerPoint);

	public static int ExcelColumnWidthCharsToPixels(double widthChars)
	{
		if (widthChars <= 0.0)
		{
			return 0;
		}

		// The inner truncate gives 18. Example: 10 chars gives (2560 + 18) / 256 × 7 ≈ 70.49,
		// truncated to 70 px.
		var widthBase = (int)Math.Truncate((256.0 * widthChars + Math.Truncate(18.285714285714285)) / 256.0 * 7.0);
		return widthBase;
	}

	/// <summary>
	/// Грубая оценка высоты многострочной ячейки по числу строк.
	/// Возвращает высоту строки в точках.
	/// </summary>
	public static double EstimateWrappedTextHeightPoints(
		string text,
		double columnWidthChars,
		double fontSizePoints,
		double lineHeightFactor = 1.25)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return MinExcelRowHeightPoints;
		}

		// One character is reserved per line, and at least 4 characters per line are assumed, so
		// narrow columns don't blow up the line count.
		var charsPerLine = Math.Max(4.0, columnWidthChars - 1.0);
		var lines = 0;
		foreach (var paragraph in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
		{
			// An empty paragraph still counts as one line.
			var paragraphLength = Math.Max(1, paragraph.Length);
			lines += (int)Math.Ceiling(paragraphLength / charsPerLine);
		}

		lines = Math.Max(1, lines);
		// Example: an 11 pt font with 2 lines gives 11 × 1.25 × 2 + 4 = 31.5 pt.
		var heightPoints = fontSizePoints * lineHeightFactor * lines + 4.0;
		return heightPoints > MinExcelRowHeightPoints ? heightPoints : MinExcelRowHeightPoints;
	}

	public static double ToFontSizePoints(double textSizeInFeet)
	{
		var points = textSizeInFeet * PointsPerFoot;
		// Font size never drops below 1 pt.
		return points > 1.0 ? points : 1.0;
	}
}
