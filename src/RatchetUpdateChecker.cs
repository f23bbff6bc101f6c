namespace SOLMEVIO.Tools;

/// <summary>
/// Disabled is kept apart from Failed, so a policy-off machine is not reported as a failed check.
/// </summary>
public enum UpdateCheckStatus
{
    /// <summary>Newer version exists for this product.</summary>
    UpdateAvailable,
    /// <summary>The requested version is current (or newer).</summary>
    UpToDate,
    /// <summary>The server doesn't know about this product.</summary>
    ProductNotFound,
    /// <summary>The check could not be completed.</summary>
    Failed,
    /// <summary>Update checks are disabled by policy on this machine.</summary>
    Disabled
}

/// <summary>
/// Outcome of adding a product to the local Ratchet service.
/// </summary>
public enum AddToRatchetStatus
{
    Added,
    AlreadyManaged,
    RatchetNotRunning,
    ProductNotFound,
    Failed
}

/// <summary>
/// NotChecked is the first member, so a default RatchetState means no probe has run yet.
/// </summary>
public enum RatchetState
{
    NotChecked,
    NotInstalled,
    NotManaged,
    NotRunning,
    Managed
}
