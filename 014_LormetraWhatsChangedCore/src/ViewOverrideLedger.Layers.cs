namespace Lormetra.WhatsChanged.Core;

/// <summary>One of the session overrides the ledger stacks on a view-element pair.</summary>
public enum OverrideLayer
{
    Change,
    FocusDim,
    FocusTarget
}

/// <summary>The presentation that wins after the active layers are resolved; Original means none is active.</summary>
public enum OverrideState
{
    Original,
    Change,
    FocusDim,
    FocusTarget
}

public sealed partial class ViewOverrideLedger<T>
{
    internal sealed partial class Entry
    {
        public bool Has(OverrideLayer layer) => layer switch
        {
            OverrideLayer.Change => ChangeKind is not null,
            OverrideLayer.FocusDim => Dimmed,
            OverrideLayer.FocusTarget => TargetKind is not null,
            _ => false
        };
    }
}
