// Plays the calling product: example <product-guid> <current-version> <api-url> [<fallback-url>]
using SOLMEVIO.Tools;

// The first three arguments are required, and a missing one throws when indexed; the fallback URL
// is taken from the fourth argument only when it is given.
var config = new RatchetUpdateCheckerConfig
{
    ProductGuid = Guid.Parse(args[0]),
    AppName = "Example",
    BaseUrl = args[2],
    FallbackBaseUrl = args.ElementAtOrDefault(3) ?? RatchetUpdateCheckerConfig.DefaultFallbackBaseUrl
};
var checker = new RatchetUpdateChecker(config);

Console.WriteLine($"Disabled by policy: {UpdatePolicy.AreUpdateChecksDisabled}");
Console.WriteLine($"Check: {await checker.CheckForUpdateAsync(args[1])}");
Console.WriteLine($"Ratchet: {checker.RatchetState}");
// Only a product not yet managed is offered adding. When Ratchet is absent, the reminder is shown
// only if due and is then recorded.
if (checker.RatchetState == RatchetState.NotManaged)
    Console.WriteLine($"Add to Ratchet: {await checker.AddToRatchetAsync()}");
else if (checker.RatchetState == RatchetState.NotInstalled && checker.ShouldShowReminder())
{
    Console.WriteLine($"Ratchet keeps products up to date. Learn More: {config.RatchetInfoUrl}");
    checker.RecordReminderShown();
}
