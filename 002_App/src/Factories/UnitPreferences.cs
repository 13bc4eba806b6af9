/*
 * Stores the current unit system behind a lock and uses it to convert, round, format and parse
 * lengths for display. Each conversion, factor and parse reads UnitSystem through the locked
 * getter, so a later SetUnitSystem affects only calls made after it. SetUnitSystem goes through
 * the private setter, which raises UnitSystemChanged only when the value actually differs.
 */
using System;
using System.Globalization;
using App.Segments;

namespace Factories
{
    public sealed class UnitPreferences : IUnitSystemApplier
    {
        private UnitSystem _unitSystem;

        public event Action UnitSystemChanged;

        private readonly object _syncRoot = new object();

        public UnitPreferences(UnitSystem unitSystem = UnitSystem.Metric)
        {
            _unitSystem = unitSystem;
        }

        public UnitSystem UnitSystem
        {
            get
            {
                lock (_syncRoot)
                {
                    return _unitSystem;
                }
            }
            private set
            {
                var changed = false;

                lock (_syncRoot)
                {
                    // The comparison and the write happen under one lock, so two racing setters
                    // cannot both see a change for the same value.
                    changed = _unitSystem != value;
                    _unitSystem = value;
                }

                // The event is raised after the lock is released, so handlers never run while
                // _syncRoot is held. Setting the current value again raises nothing.
                if (changed)
                    UnitSystemChanged?.Invoke();
            }
        }

        public string UnitName
        {
            // The label is "m" for Metric and "ft" for every other unit system.
            get { return UnitSystem == UnitSystem.Metric ? "m" : "ft"; }
        }

        public double ConvertToDisplay(double sourceMetric)
        {
            return UnitSystem == UnitSystem.Metric
                ? MeasurementDisplayUnits.FromFeet(sourceMetric)
                : MeasurementDisplayUnits.FromMeters(sourceMetric);
        }

        public double ConvertToDisplayRounded(double sourceMetric, int decimals)
        {
            // Math.Round defaults to round-half-to-even, so 2.25 at 1 decimal gives 2.2, not 2.3.
            return Math.Round(ConvertToDisplay(sourceMetric), decimals);
        }

        public double ConvertFromDisplay(double displayValue)
        {
            return UnitSystem == UnitSystem.Metric
                ? MeasurementDisplayUnits.ToFeet(displayValue)
                : MeasurementDisplayUnits.ToMeters(displayValue);
        }

        public double FeetPerMeter
        {
            // This and the three factor properties below each pick one of two fixed constants,
            // depending on whether the unit system is Metric.
            get { return UnitSystem == UnitSystem.Metric ? 3.2808398950131235 : 4.0; }
        }

        public double FeetPerFifthMeter
        {
            get { return UnitSystem == UnitSystem.Metric ? 0.6561679790026247 : 0.6666666666666666; }
        }

        public double FeetPerCentimeter
        {
            get { return UnitSystem == UnitSystem.Metric ? 0.03280839895013123 : 0.041666666666666664; }
        }

        public double FeetPerHalfCentimeter
        {
            get { return UnitSystem == UnitSystem.Metric ? 0.016404199475065617 : 0.020833333333333332; }
        }

        public string FormatDisplay(double sourceMetric, int decimals = 1)
        {
            var displayValue = ConvertToDisplayRounded(sourceMetric, decimals);
            // The value is formatted with the current culture, so the decimal separator follows
            // the user's locale.
            return string.Format(CultureInfo.CurrentCulture, "{0}", displayValue);
        }

        public string FormatDimensions(double length, double width, double height, int decimals = 1)
        {
            var l = FormatDisplay(length, decimals);
            var w = FormatDisplay(width, decimals);
            var h = FormatDisplay(height, decimals);
            // The three values are joined with the culture's list separator and no spaces: 1.5, 2
            // and 3 give "1.5,2,3" where that separator is a comma.
            return l + CultureInfo.CurrentCulture.TextInfo.ListSeparator + w + CultureInfo.CurrentCulture.TextInfo.ListSeparator + h;
        }

        public bool TryParseLength(string text, out double sourceMetric)
        {
            double ignoredDisplayValue;
            // Both parse methods call the same core parser with the current unit system and keep
            // only one of its two outputs, discarding the other.
            return MeasurementParsingCore.TryParseLength(text, UnitSystem, out sourceMetric, out ignoredDisplayValue);
        }

        public bool TryParseLengthSwapped(string text, out double displayValue)
        {
            double ignoredSourceMetric;
            return MeasurementParsingCore.TryParseLength(text, UnitSystem, out ignoredSourceMetric, out displayValue);
        }

        public void SetUnitSystem(UnitSystem unitSystem)
        {
            UnitSystem = unitSystem;
        }
    }
}
