using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Win32;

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

/// <summary>
/// Checks the update API for a newer version of the calling product: the local Ratchet service
/// first where it runs, then the primary API, then the fallback API.
/// </summary>
public sealed class RatchetUpdateChecker(RatchetUpdateCheckerConfig config)
{
    private static readonly HttpClient Http = new();

    /// <summary>The last probe's result; NotChecked until one runs.</summary>
    public RatchetState RatchetState { get; private set; }

    public async Task<UpdateCheckStatus> CheckForUpdateAsync(string currentVersion, CancellationToken cancellationToken = default)
    {
        if (config.IsDisabledByPolicy()) return UpdateCheckStatus.Disabled;
        var current = VersionText.TryParse(currentVersion);
        if (current is null) return UpdateCheckStatus.Failed;

        var endpoints = new List<(string, TimeSpan)> { (config.BaseUrl, config.Timeout), (config.FallbackBaseUrl, config.Timeout) };
        if (config.CheckLocalRatchet
            && await ProbeRatchetAsync(cancellationToken) is RatchetState.NotManaged or RatchetState.Managed)
            endpoints.Insert(0, (config.RatchetServiceUrl, config.LocalTimeout));

        var path = $"api/products/{config.ProductGuid}" + (config.InstallationGuid is { } id ? $"?installation={id}" : "");
        foreach (var (url, timeout) in endpoints)
        {
            // Only an unreachable endpoint hands on to the next one.
            using var response = await SendAsync(new(HttpMethod.Get, Url(url, path)), timeout, cancellationToken);
            if (response is null) continue;
            if (response.StatusCode == HttpStatusCode.NotFound) return UpdateCheckStatus.ProductNotFound;
            try
            {
                var latest = response.IsSuccessStatusCode
                    ? VersionText.TryParse((await response.Content.ReadFromJsonAsync<ProductVersion>(cancellationToken))?.Version)
                    : null;
                return latest is null ? UpdateCheckStatus.Failed
                    : VersionText.Normalize(latest) > VersionText.Normalize(current) ? UpdateCheckStatus.UpdateAvailable
                    : UpdateCheckStatus.UpToDate;
            }
            catch (JsonException)
            {
                return UpdateCheckStatus.Failed;
            }
        }
        return UpdateCheckStatus.Failed;
    }

    public async Task<RatchetState> ProbeRatchetAsync(CancellationToken cancellationToken = default)
    {
        using (var key = Registry.LocalMachine.OpenSubKey($@"SYSTEM\CurrentControlSet\Services\{config.RatchetServiceName}"))
        {
            if (key is null) return RatchetState = RatchetState.NotInstalled;
        }
        using var response = await SendAsync(new(HttpMethod.Get, Url(config.RatchetServiceUrl, "")), config.LocalTimeout, cancellationToken);
        return RatchetState = response is null ? RatchetState.NotRunning
            : File.Exists(Path.Combine(config.RatchetAppsPath, $"{config.ProductGuid}.json")) ? RatchetState.Managed
            : RatchetState.NotManaged;
    }

    public async Task<AddToRatchetStatus> AddToRatchetAsync(CancellationToken cancellationToken = default)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, Url(config.RatchetServiceUrl, $"api/apps/{config.ProductGuid}"))
        {
            Content = JsonContent.Create(new { name = config.AppName })
        };
        using var response = await SendAsync(request, config.LocalTimeout, cancellationToken);
        return response switch
        {
            null => AddToRatchetStatus.RatchetNotRunning,
            { IsSuccessStatusCode: true } => AddToRatchetStatus.Added,
            { StatusCode: HttpStatusCode.Conflict } => AddToRatchetStatus.AlreadyManaged,
            { StatusCode: HttpStatusCode.NotFound } => AddToRatchetStatus.ProductNotFound,
            _ => AddToRatchetStatus.Failed
        };
    }

    /// <summary>Due when no time is recorded for this product or ReminderInterval has passed since it.</summary>
    public bool ShouldShowReminder() =>
        !DateTime.TryParse(File.Exists(ReminderFile) ? File.ReadAllText(ReminderFile) : null, null,
                           DateTimeStyles.RoundtripKind, out var shown)
        || DateTime.UtcNow - shown >= config.ReminderInterval;

    public void RecordReminderShown()
    {
        Directory.CreateDirectory(config.ReminderStatePath);
        File.WriteAllText(ReminderFile, DateTime.UtcNow.ToString("O"));
    }

    private string ReminderFile => Path.Combine(config.ReminderStatePath, $"{config.ProductGuid}.txt");

    private static string Url(string baseUrl, string path) => $"{baseUrl.TrimEnd('/')}/{path}";

    /// <summary>Null when no answer comes within the timeout.</summary>
    private static async Task<HttpResponseMessage?> SendAsync(HttpRequestMessage request, TimeSpan timeout,
                                                              CancellationToken cancellationToken)
    {
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);
        try
        {
            return await Http.SendAsync(request, timeoutSource.Token);
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException
                                   && !cancellationToken.IsCancellationRequested)
        {
            return null;
        }
    }

    private sealed record ProductVersion(string? Version);
}
