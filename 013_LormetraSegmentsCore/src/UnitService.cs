/*
 * Holds the active unit system behind a lock and converts between stored feet and display values:
 * inches for Imperial, millimetres otherwise. Formatting rounds in the display unit and uses the
 * current culture. Parsing goes to LengthInputParser with the active system as the default unit.
 * SetUnitSystem raises UnitSystemChanged only when the system actually changes.
 */
using System;
using System.Globalization;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure C# unit / formatting / parsing service. Internal storage is always feet;
    /// this service converts at the user-display boundary.
    /// </summary>
    public sealed class UnitService : IUnitService
    {
        private readonly object _syncRoot = new();
        /// <summary>
        /// Read and written only under _syncRoot.
        /// </summary>
        private LengthUnitSystem _unitSystem;

        public UnitService(LengthUnitSystem initialSystem = LengthUnitSystem.Metric)
        {
            _unitSystem = initialSystem;
        }

        public LengthUnitSystem UnitSystem
        {
            get { lock (_syncRoot) { return _unitSystem; } }
            private set
            {
                bool changed;
                lock (_syncRoot)
                {
                    changed = _unitSystem != value;
                    _unitSystem = value;
                }
                // The event is raised after the lock is released and only on a real change, so
                // setting the same system twice notifies once.
                if (changed) UnitSystemChanged?.Invoke();
            }
        }

        /// <summary>
        /// The symbol alone; FormatLength does not add it to its text.
        /// </summary>
        public string UnitSymbol => UnitSystem == LengthUnitSystem.Imperial ? "in" : "mm";

        public double FeetToDisplay(double feet) =>
            UnitSystem == LengthUnitSystem.Imperial
                ? UnitConversion.FeetToInches(feet)
                : UnitConversion.FeetToMillimeters(feet);

        public double FeetToDisplay(double feet, int roundDecimals) =>
            Math.Round(FeetToDisplay(feet), roundDecimals);

        public double DisplayToFeet(double displayValue) =>
            UnitSystem == LengthUnitSystem.Imperial
                ? UnitConversion.InchesToFeet(displayValue)
                : UnitConversion.MillimetersToFeet(displayValue);

        /// <summary>
        /// Defaults in feet: length 4 ft (48 in) or 1000 mm, width 8 in or 200 mm, thickness 0.5 in
        /// or 10 mm, and an edge step of 0.25 in or 5 mm.
        /// </summary>
        public double DefaultLengthFeet => UnitSystem == LengthUnitSystem.Imperial ? 4.0 : 1000.0 / 304.8;
        public double DefaultWidthFeet => UnitSystem == LengthUnitSystem.Imperial ? (2.0 / 3.0) : 200.0 / 304.8;
        public double DefaultThicknessFeet => UnitSystem == LengthUnitSystem.Imperial ? (1.0 / 24.0) : 10.0 / 304.8;
        public double EdgeStepFeet => UnitSystem == LengthUnitSystem.Imperial ? (1.0 / 48.0) : 5.0 / 304.8;

        /// <summary>
        /// Example: 1 ft with one decimal gives "304.8" in Metric, or "304,8" under a decimal-comma
        /// culture, and "12" in Imperial.
        /// </summary>
        public string FormatLength(double lengthFeet, int roundDecimals = 1)
        {
            var display = FeetToDisplay(lengthFeet, roundDecimals);
            return string.Format(CultureInfo.CurrentCulture, "{0}", display);
        }

        public string FormatDimensions(double lengthFeet, double widthFeet, double thicknessFeet, int roundDecimals = 1)
        {
            var l = FormatLength(lengthFeet, roundDecimals);
            var w = FormatLength(widthFeet, roundDecimals);
            var t = FormatLength(thicknessFeet, roundDecimals);
            return $"{l} × {w} × {t}";
        }

        /// <summary>
        /// Both parse methods read a number without a unit in the active system's unit, and each
        /// returns only one of the parser's two outputs.
        /// </summary>
        public bool TryParseDisplay(string? input, out double displayValue) =>
            LengthInputParser.TryParse(input, UnitSystem, out displayValue, out _);

        public bool TryParseFeet(string? input, out double feetValue) =>
            LengthInputParser.TryParse(input, UnitSystem, out _, out feetValue);

        public void SetUnitSystem(LengthUnitSystem system) { UnitSystem = system; }

        public event Action? UnitSystemChanged;
    }
}
