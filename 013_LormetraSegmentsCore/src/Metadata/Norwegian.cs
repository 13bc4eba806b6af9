namespace Lormetra.Segments.Core.Metadata;

/// <summary>Norwegian argument messages of the segment request types.</summary>
public static class Norwegian
{
    public const string SegmentIdMustNotBeEmpty = "Segment-id kan ikke være tom.";

    public const string TargetDefinitionIdMustNotBeEmpty = "Id for målsegmenttypen kan ikke være tom.";

    public const string GroupNameCannotBeNullOrWhitespace = "Gruppenavnet kan ikke være tomt.";

    /// <summary>Fallback names used where a value is missing.</summary>
    public static class Default
    {
        /// <summary>Schedule section name of entries without a schedule group.</summary>
        public const string UngroupedGroupName = "SP-29";
    }
}
