// Stand-in for the Ratchet product API and the local Ratchet service, which these machines lack.
// Options: --urls, --products FILE (one "guid version" pair a line), --apps FOLDER.
var builder = WebApplication.CreateBuilder(args);
var products = File.ReadLines(builder.Configuration["products"] ?? throw new ArgumentException("--products FILE"))
    .Select(line => line.Trim().Split(' ', 2, StringSplitOptions.TrimEntries))
    .Where(pair => pair.Length == 2)
    .ToDictionary(pair => Guid.Parse(pair[0]), pair => pair[1]);
var apps = builder.Configuration["apps"] ?? Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ratchet", "Configs", "Apps");

var app = builder.Build();
app.MapGet("/", () => "Ratchet stand-in");
app.MapGet("/api/products/{guid:guid}", (Guid guid) =>
    products.TryGetValue(guid, out var version) ? Results.Ok(new { version }) : Results.NotFound());
app.MapPost("/api/apps/{guid:guid}", async (Guid guid, HttpRequest request) =>
{
    var file = Path.Combine(apps, $"{guid}.json");
    if (!products.ContainsKey(guid)) return Results.NotFound();
    if (File.Exists(file)) return Results.Conflict();
    Directory.CreateDirectory(apps);
    await using var stream = File.Create(file);
    await request.Body.CopyToAsync(stream);
    return Results.StatusCode(StatusCodes.Status201Created);
});
app.Run();
