using System.Net;
using System.Net.Sockets;
using SOLMEVIO.Tools;

public class RatchetUpdateCheckerTests
{
    private static readonly Guid Product = Guid.NewGuid();
    private static readonly string Apps = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Static fields initialise in textual order, so Product and Apps exist before StartServer
    /// reads them. Dead is a port that was free a moment ago, so nothing listens there.
    /// </summary>
    private static readonly string Api = StartServer(), Dead = Url();
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public RatchetUpdateCheckerTests() => Environment.SetEnvironmentVariable("REGISTRY_ROOT", folder);

    private static string Url()
    {
        // Port 0 lets the OS pick a free port, and stopping the listener frees it again for the
        // caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        return url;
    }

    // Runs the Ratchet stand-in in this process on a free loopback port.
    private static string StartServer()
    {
        var products = Path.GetTempFileName();
        File.WriteAllText(products, $"{Product} 2.0.0");
        // Built here: the server thread must not read this class's statics while they are initialised.
        var args = new[] { "--urls", Url(), "--products", products, "--apps", Apps };
        // The server's entry point blocks in app.Run, so it runs on a pool thread and is never
        // awaited.
        _ = Task.Run(() => System.Reflection.Assembly.Load("RatchetServer").EntryPoint!.Invoke(null, [args]));
        for (var tries = 0; ; tries++)
        {
            // This polls the root endpoint until the server answers, and connection failures
            // arrive wrapped in AggregateException. After 100 caught failures, about ten seconds,
            // the next one escapes.
            try { new HttpClient().GetAsync(args[1]).Wait(); return args[1]; }
            catch (AggregateException) when (tries < 100) { Thread.Sleep(100); }
        }
    }

    private RatchetUpdateChecker Checker(Guid? product = null, string? baseUrl = null, string? fallback = null,
        string? local = null, bool disabled = false, TimeSpan? interval = null) => new(new RatchetUpdateCheckerConfig
    {
        ProductGuid = product ?? Product,
        BaseUrl = baseUrl ?? Api,
        FallbackBaseUrl = fallback ?? Dead,
        RatchetServiceUrl = local ?? Api,
        RatchetAppsPath = Apps,
        ReminderStatePath = folder,
        ReminderInterval = interval ?? TimeSpan.FromDays(1),
        IsDisabledByPolicy = () => disabled
    });

    /// <summary>
    /// Creating this key folder under the test's REGISTRY_ROOT is what moves the probe from
    /// NotInstalled to an installed state.
    /// </summary>
    private void InstallRatchetService() =>
        Directory.CreateDirectory(Path.Combine(folder, "SYSTEM", "CurrentControlSet", "Services", "Ratchet.Svc"));

    [Fact]
    public async Task CheckComparesWithTheServedVersion()
    {
        Assert.Equal(UpdateCheckStatus.UpdateAvailable, await Checker().CheckForUpdateAsync("1.9"));
        Assert.Equal(UpdateCheckStatus.UpToDate, await Checker().CheckForUpdateAsync("v2.0"));
    }

    [Fact]
    public async Task CheckBranches()
    {
        // An unlisted GUID gets ProductNotFound, a dead main URL falls back to a working one, and
        // empty version text fails.
        Assert.Equal(UpdateCheckStatus.ProductNotFound, await Checker(Guid.NewGuid()).CheckForUpdateAsync("1.0"));
        Assert.Equal(UpdateCheckStatus.UpdateAvailable, await Checker(baseUrl: Dead, fallback: Api).CheckForUpdateAsync("1.0"));
        Assert.Equal(UpdateCheckStatus.Failed, await Checker(baseUrl: Dead).CheckForUpdateAsync("1.0"));
        Assert.Equal(UpdateCheckStatus.Disabled, await Checker(disabled: true).CheckForUpdateAsync("1.0"));
        Assert.Equal(UpdateCheckStatus.Failed, await Checker().CheckForUpdateAsync(""));
    }

    [Fact]
    public async Task ProbeFindsTheRatchetState()
    {
        var checker = Checker(Guid.NewGuid());
        Assert.Equal(RatchetState.NotInstalled, await checker.ProbeRatchetAsync());
        InstallRatchetService();
        Assert.Equal(RatchetState.NotRunning, await Checker(local: Dead).ProbeRatchetAsync());
        await checker.ProbeRatchetAsync();
        Assert.Equal(RatchetState.NotManaged, checker.RatchetState);
    }

    [Fact]
    public async Task AddMakesTheProductManaged()
    {
        InstallRatchetService();
        var checker = Checker();
        Assert.Equal(AddToRatchetStatus.Added, await checker.AddToRatchetAsync());
        Assert.Equal(RatchetState.Managed, await checker.ProbeRatchetAsync());
        // A second add for the same product, whose apps file now exists, reports AlreadyManaged.
        Assert.Equal(AddToRatchetStatus.AlreadyManaged, await checker.AddToRatchetAsync());
        Assert.Equal(AddToRatchetStatus.RatchetNotRunning, await Checker(local: Dead).AddToRatchetAsync());
    }

    [Fact]
    public void ReminderIsDueOncePerInterval()
    {
        var checker = Checker();
        Assert.True(checker.ShouldShowReminder());
        checker.RecordReminderShown();
        Assert.False(checker.ShouldShowReminder());
        // With a zero interval the reminder is due again right after being recorded in this same
        // folder.
        Assert.True(Checker(interval: TimeSpan.Zero).ShouldShowReminder());
    }
}
