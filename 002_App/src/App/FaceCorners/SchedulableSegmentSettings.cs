namespace App.FaceCorners
{
    /// <summary>
    /// A type's values as one plate's schedule parameters hold them (lengths in feet).
    /// </summary>
    public readonly record struct SchedulableSegmentSettings(
        string Mark,
        string Description,
        double LengthFeet,
        double WidthFeet,
        double ThicknessFeet,
        string UnfoldedWidth,
        string ScheduleGroup,
        string RalCode);
}
