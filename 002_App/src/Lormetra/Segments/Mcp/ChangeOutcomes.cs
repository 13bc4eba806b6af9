namespace Lormetra.Segments.Mcp;

/// <summary>
/// Per-item outcome values used inside the change tools' structured result
/// lists.
/// </summary>
internal static class ChangeOutcomes
{
    /// <summary>
    /// These strings appear in structured results and refusal text, so their spelling is part of
    /// the contract.
    /// </summary>
    public const string WouldApply = "WouldApply";
    public const string Applied = "Applied";
    public const string NotApplicable = "NotApplicable";
    public const string TypeNotFound = "TypeNotFound";
    public const string SegmentNotFound = "SegmentNotFound";
    public const string MarkAlreadyUsed = "MarkAlreadyUsed";
    public const string RequiresLengthConfirmation = "RequiresLengthConfirmation";
    public const string RequiresUnique = "RequiresUnique";
    public const string SetupRequired = "SetupRequired";
    public const string HubBusy = "HubBusy";
    public const string DocumentReadOnly = "DocumentReadOnly";
    public const string TransactionAlreadyOpen = "TransactionAlreadyOpen";
    public const string CheckedOutByOtherUser = "CheckedOutByOtherUser";
    public const string Failed = "Failed";

    /// <summary>True when the outcome means the whole call was refused (tool-error content).</summary>
    public static bool IsRefusal(string outcome)
    {
        return outcome == TypeNotFound
            || outcome == SegmentNotFound
            || outcome == MarkAlreadyUsed;
    }
}
