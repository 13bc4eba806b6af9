/*
 * Sorts parameter names, in English or Russian, into main dimensions, secondary dimensions or
 * derived quantities. It does this by case-insensitive lookup in three fixed name sets. The checks
 * are independent, so callers may combine them in any order.
 */
using System;
using System.Collections.Generic;

namespace Lormetra.WhatsChanged.Core
{
    /// <summary>
    /// The sets overlap: Perimeter, PanelArrayLength, System Length and the join cutback and
    /// extension names are both secondary and derivative, so one name can pass IsDimensionParameter
    /// and IsDerivativeParameter together.
    /// </summary>
    public static class DimensionParameterClassifier
    {
        // Основные размерные параметры
        private static readonly HashSet<string> MainDimensionNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "Length", "Длина",
            "Cut Length", "Длина реза",
            "Height", "Высота",
            "Unconnected Height", "Неприсоединенная высота",
            "Width", "Ширина",
            "Thickness", "Толщина"
        };

        // Прочие размерные параметры (вторичные)
        private static readonly HashSet<string> SecondaryDimensionNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "Radius", "Радиус",
            "Diameter", "Диаметр",
            "Perimeter", "Периметр",
            "Offset", "Смещение",
            "Base Offset", "Top Offset", "Смещение снизу", "Смещение сверху",
            "Elevation", "Отметка",
            "Elevation at Bottom", "Elevation at Top", "Отметка низа", "Отметка верха",
            "Start Join Cutback", "End Join Cutback", "Start Extension", "End Extension", "Cutback", "Врезка",
            "PanelArrayLength", "System Length", "Длина системы"
        };

        // Расчетные/производные
        private static readonly HashSet<string> DerivativeNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "Volume", "Объем", "Объём",
            "Area", "Площадь", "Paint Area", "Площадь покраски", "Площадь окраски", "Surface Area", "Площадь поверхности",
            "Weight", "Вес", "Exact Weight", "Точный вес", "Масса",
            "Perimeter", "Периметр",
            "PanelArrayLength", "System Length", "Длина системы", "End Join Cutback", "Start Join Cutback", "End Extension", "Start Extension"
        };

        /// <summary>
        /// Является ли измененный параметр обычным размерным (основным или вторичным).
        /// </summary>
        public static bool IsDimensionParameter(string paramName)
        {
            // Null, empty or whitespace-only names match no set and return false.
            if (string.IsNullOrWhiteSpace(paramName)) return false;
            // Trimming lets " Width " match, and the sets ignore case, so "WIDTH" matches too.
            var p = paramName.Trim();
            // Derivative-only names such as Volume or Area return false here.
            return MainDimensionNames.Contains(p) || SecondaryDimensionNames.Contains(p);
        }

        /// <summary>
        /// Является ли параметр строго основным.
        /// </summary>
        public static bool IsMainDimensionParameter(string paramName)
        {
            if (string.IsNullOrWhiteSpace(paramName)) return false;
            // Secondary names such as Radius or Offset return false here, unlike in
            // IsDimensionParameter.
            return MainDimensionNames.Contains(paramName.Trim());
        }

        /// <summary>
        /// Является ли параметр расчетным/производным (Объем, Площадь и т.д.).
        /// </summary>
        public static bool IsDerivativeParameter(string paramName)
        {
            if (string.IsNullOrWhiteSpace(paramName)) return false;
            // Uses the same trimmed, case-insensitive lookup as the other checks.
            return DerivativeNames.Contains(paramName.Trim());
        }
    }
}
