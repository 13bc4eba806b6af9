namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure unit conversion constants / helpers.
    /// Internal storage is always feet; conversion happens only at the user-display boundary.
    /// </summary>
    public static class UnitConversion
    {
        /// <summary>
        /// Exact by definition: 1 ft = 304.8 mm, so 1 in = 25.4 mm.
        /// </summary>
        public const double MillimetersPerFoot = 304.8;
        public const double InchesPerFoot = 12.0;

        /// <summary>
        /// All stored lengths are in feet. Only display code should call these. For example, 1000
        /// mm ≈ 3.281 ft.
        /// </summary>
        public static double MillimetersToFeet(double millimeters) => millimeters / MillimetersPerFoot;
        public static double FeetToMillimeters(double feet) => feet * MillimetersPerFoot;

        public static double InchesToFeet(double inches) => inches / InchesPerFoot;
        public static double FeetToInches(double feet) => feet * InchesPerFoot;
    }
}
