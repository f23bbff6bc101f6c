namespace SOLMEVIO.Tools;

/// <summary>
/// Parse "1.9", "1.9.0", or "v1.9.0-beta1" → Version. Returns null when the
/// text isn't a recognizable version, so callers can fall back gracefully
/// (e.g. server returns an unparseable saved-version string).
/// </summary>
internal static class VersionText
{
    internal static Version? TryParse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        var trimmed = text.Trim();
        if (trimmed.StartsWith('v') || trimmed.StartsWith('V')) trimmed = trimmed[1..];

        // Any suffix is dropped, so "v1.9.0-beta1" becomes "1.9.0". The pre-release part is
        // ignored in comparisons.
        var cut = trimmed.IndexOfAny(new[] { '-', '+', ' ' });
        if (cut >= 0) trimmed = trimmed[..cut];

        // Version.TryParse needs at least two parts, so "2" becomes "2.0".
        if (!trimmed.Contains('.')) trimmed += ".0";

        return Version.TryParse(trimmed, out var v) ? v : null;
    }

    /// <summary>
    /// Version reports unset Build and Revision as -1. Clamping them to 0 makes 1.9 equal 1.9.0.0.
    /// </summary>
    internal static Version Normalize(Version v)
        // Missing build and revision parts compare as zero, so
        // 1.9 == 1.9.0 == 1.9.0.0.
        => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
}
