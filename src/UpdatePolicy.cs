using Microsoft.Win32;

namespace SOLMEVIO.Tools;

/// <summary>
/// Static policy checks for SOLMEVIO Ratchet update behavior.
///
/// <para>Machine policy lets IT disable update checks through the registry
/// without changing each product's local configuration.</para>
/// </summary>
public static class UpdatePolicy
{
    public const string KeyPath = @"SOFTWARE\Policies\Solutions Group Unlimited\Updates";
    public const string DisableValueName = "DisableUpdateChecks";

    /// <summary>
    /// True when machine policy disables Ratchet update checks.
    ///
    /// <para>Accepted DWORD/QWORD/string values: <c>1</c>, <c>true</c>,
    /// <c>True</c>, or <c>TRUE</c>. Missing values and read errors intentionally
    /// fail open so a broken policy probe cannot prevent a valid check.</para>
    /// </summary>
    public static bool AreUpdateChecksDisabled
    {
        get
        {
            try
            {
                // A missing key gives null here, and the switch turns the null into false.
                using var key = Registry.LocalMachine.OpenSubKey(KeyPath);
                var raw = key?.GetValue(DisableValueName);

                // DWORD values arrive as int and QWORD values as long. Binary, multi-string and
                // any other type fall through to false.
                return raw switch
                {
                    int i => i != 0,
                    long l => l != 0,
                    string s => s.Trim() is "1" or "true" or "True" or "TRUE",
                    _ => false
                };
            }
            catch (Exception ex) when (ex is System.Security.SecurityException
                                       or UnauthorizedAccessException
                                       or IOException)
            {
                // Policy must never make product startup fragile. If we cannot
                // read the key, behave as though no policy disabled checks.
                return false;
            }
        }
    }
}
