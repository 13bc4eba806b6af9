/*
 * Groups eleven double parameters in an immutable record with two static presets, one derived from
 * the other.
 */
namespace Model
{
    public readonly record struct ProfileParameters(double Span, double Reach, double Gap, double Pitch, double Angle, double Clearance, double Offset, double Depth, double Margin, double Step, double Ratio)
    {
        public static ProfileParameters Nominal { get; } = new ProfileParameters(0.13123359580052493, 0.09842519685039369, 15.0, 0.016404199475065617, 1.15, 0.03280839895013123, 0.03937007874015748, 0.049212598425196846, 45.0, 0.016404199475065617, 0.16404199475065617);

        /// <summary>
        /// Must stay below Nominal because static initializers run in order; copies it, changing
        /// only Offset and Depth.
        /// </summary>
        public static ProfileParameters Adjusted { get; } = Nominal with { Offset = 0.03280839895013123, Depth = 0.03937007874015748 };
    }
}
