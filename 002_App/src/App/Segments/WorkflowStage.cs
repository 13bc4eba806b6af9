namespace App.Segments;

/// <summary>
///     The stages an item passes through in the workflow
/// </summary>
public enum WorkflowStage {
    /// <summary>
    /// Numbers are explicit, so a new stage needs its own unused value.
    /// </summary>
    Check = 0,
    Construction = 1,
    Drafting = 2,
    Hidden = 3
}
