namespace Lormetra.UpdateManager.Core;

/// <summary>How UpdateManager was launched from the host plugin or Windows registry.</summary>
public enum UpdateManagerLaunchMode
{
    /// <summary>Silent startup or default user-initiated flow.</summary>
    Auto,

    /// <summary>Force interactive check regardless of schedule settings.</summary>
    Manual,

    /// <summary>Install an already-verified batch left by a trusted copy (elevated child).</summary>
    InstallBatch,
}
