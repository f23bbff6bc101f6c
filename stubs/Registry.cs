// Stand-in for the Windows registry, which these machines lack. A key is a folder under the folder
// named by REGISTRY_ROOT (default: ./registry); a value is a file holding its text, a whole
// number read as a DWORD (int).
namespace Microsoft.Win32;

internal static class Registry
{
    public static RegistryKey LocalMachine => new(Environment.GetEnvironmentVariable("REGISTRY_ROOT") ?? "registry");
}

internal sealed class RegistryKey(string folder) : IDisposable
{
    public RegistryKey? OpenSubKey(string name)
    {
        var path = Path.Combine(folder, name.Replace('\\', '/'));
        return Directory.Exists(path) ? new(path) : null;
    }

    public object? GetValue(string name)
    {
        var path = Path.Combine(folder, name);
        if (!File.Exists(path)) return null;
        var text = File.ReadAllText(path);
        return int.TryParse(text, out var dword) ? dword : text;
    }

    public void Dispose() { }
}
