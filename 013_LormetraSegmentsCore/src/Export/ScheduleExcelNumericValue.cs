using System;

namespace Lormetra.Segments.Core.Export;

public static class ScheduleExcelNumericValue
{
	/// <summary>
	/// Формат ячейки для записи числа вместо текста. Возвращает пустую строку,
	/// если число десятичных знаков не больше нуля.
	/// </summary>
	public static string FormatFromDecimalPlaces(int decimalPlaces)
	{
		// Zero or negative places give an empty format, and the caller then writes no numeric
		// format.
		if (decimalPlaces <= 0)
		{
			return string.Empty;
		}

		var sb = new System.Text.StringBuilder("0.");
		// Example: 2 places gives "0.00"; the count is capped at 10.
		sb.Append('0', Math.Min(decimalPlaces, 10));
		return sb.ToString();
	}

	/// <summary>
	/// Пробует распознать строку как чистое число (без единиц измерения и суффиксов).
	/// Сначала по текущей культуре, затем по инвариантной, затем с заменой «,» на «.».
	/// Строки с буквами или знаком «%» не считаются числами.
	/// </summary>
	public static bool TryParsePlainNumber(string text, out double value)
	{
		value = 0.0;
		if (text is null)
		{
			return false;
		}

		var trimmed = text.Trim();
		if (trimmed.Length == 0)
		{
			return false;
		}

		foreach (var ch in trimmed)
		{
			// Checked before any parse so that text such as "1e5" or "Infinity" is rejected even
			// where a culture would accept it.
			if (char.IsLetter(ch) || ch == '%')
			{
				return false;
			}
		}

		// Current culture is tried first, so "1,5" under a comma-decimal culture reads as 1.5.
		if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value))
		{
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}

		if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
		{
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}

		// Last fallback: commas become dots, but only when the text actually contains a comma.
		var normalized = trimmed.Replace(',', '.');
		if (!string.Equals(normalized, trimmed, StringComparison.Ordinal)
			&& double.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
		{
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}

		return false;
	}
}
