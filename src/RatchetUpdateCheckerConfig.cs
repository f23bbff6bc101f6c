namespace SOLMEVIO.Tools;

/// <summary>
/// Configuration for the Ratchet update check: the server's product update
/// API with a fallback endpoint, the optional local Ratchet service, and the
/// reminder settings.
/// </summary>
public sealed class RatchetUpdateCheckerConfig
{
    /// <summary>
    /// Default base URL of the Ratchet API — the canonical endpoint.
    /// </summary>
    public const string DefaultBaseUrl = "https://ratchetapi.primary.example";

    /// <summary>
    /// Default fallback URL, used when the primary base URL is unreachable.
    /// </summary>
    public const string DefaultFallbackBaseUrl = "https://ratchetapi.fallback.example";

    /// <summary>Default Ratchet service name used for the optional local path.</summary>
    public const string DefaultRatchetServiceName = "Ratchet.Svc";

    /// <summary>Default local Ratchet API endpoint used for the optional local path.</summary>
    public const string DefaultRatchetServiceUrl = "http://localhost:62012";

    /// <summary>
    /// Products/services page where users can learn about and install the
    /// Ratchet launcher.
    /// </summary>
    public const string DefaultRatchetInfoUrl = "https://www.vendor.example/products_services";

    /// <summary>
    /// Required — the GUID of the calling app as registered in Ratchet.
    /// </summary>
    public required Guid ProductGuid { get; init; }

    /// <summary>
    /// Optional override for the installation GUID.
    /// </summary>
    public Guid? InstallationGuid { get; init; }

    /// <summary>
    /// Friendly name shown in tray/menu UI.
    /// </summary>
    public string? AppName { get; init; }

    /// <summary>Primary API base URL. Defaults to <see cref="DefaultBaseUrl"/>.</summary>
    public string BaseUrl { get; init; } = DefaultBaseUrl;

    /// <summary>
    /// Fallback API base URL. Defaults to <see cref="DefaultFallbackBaseUrl"/>.
    /// </summary>
    public string FallbackBaseUrl { get; init; } = DefaultFallbackBaseUrl;

    /// <summary>Timeout for the single API call. Defaults to 15s.</summary>
    public TimeSpan Timeout { get; init; } = TimeSpan.FromSeconds(15);

    // ── Optional local-companion mode ───────────────────────────
    // These knobs only matter when CheckLocalRatchet is true.

    /// <summary>
    /// Probe Ratchet on localhost first. On by default.
    /// </summary>
    public bool CheckLocalRatchet { get; init; } = true;

    /// <summary>Windows service name of the local Ratchet service.</summary>
    public string RatchetServiceName { get; init; } = DefaultRatchetServiceName;

    /// <summary>Local Ratchet API base, used when <see cref="CheckLocalRatchet"/> is true.</summary>
    public string RatchetServiceUrl { get; init; } = DefaultRatchetServiceUrl;

    /// <summary>Where Ratchet's per-app configuration is stored.</summary>
    public string RatchetAppsPath { get; init; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                     "Ratchet", "Configs", "Apps");

    /// <summary>Local API timeout. Kept short so non-Ratchet machines don't hang on app boot.</summary>
    public TimeSpan LocalTimeout { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>URL for the "Learn More" link in the Ratchet info dialog.</summary>
    public string RatchetInfoUrl { get; init; } = DefaultRatchetInfoUrl;

    /// <summary>
    /// How often the reminder dialog is allowed to re-fire. Default 14 days.
    /// </summary>
    public TimeSpan ReminderInterval { get; init; } = TimeSpan.FromDays(14);

    /// <summary>
    /// Location of the reminder state. Defaults to
    /// <c>%LocalAppData%\SOLMEVIO\Ratchet</c>.
    /// </summary>
    public string ReminderStatePath { get; init; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SOLMEVIO", "Ratchet");

    /// <summary>
    /// Optional policy gate. Defaults to <see cref="UpdatePolicy.AreUpdateChecksDisabled"/>;
    /// tests can inject a stable value without writing registry policy.
    /// </summary>
    internal Func<bool> IsDisabledByPolicy { get; init; } =
        () => UpdatePolicy.AreUpdateChecksDisabled;
}
