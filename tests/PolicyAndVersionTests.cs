using SOLMEVIO.Tools;

// Tests share the process-wide REGISTRY_ROOT variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PolicyAndVersionTests
{
    [Fact]
    public void PolicyReadsTheDisableValueFromTheRegistry()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("REGISTRY_ROOT", root);
        Assert.False(UpdatePolicy.AreUpdateChecksDisabled);

        var key = Directory.CreateDirectory(Path.Combine(root, UpdatePolicy.KeyPath.Replace('\\', '/'))).FullName;
        // As these cases show, "1" and "true" in any case disable checks, while "0" and other text
        // such as "yes" do not.
        foreach (var (text, disabled) in new[] { ("1", true), ("0", false), ("true", true), ("TRUE", true), ("yes", false) })
        {
            File.WriteAllText(Path.Combine(key, UpdatePolicy.DisableValueName), text);
            Assert.Equal(disabled, UpdatePolicy.AreUpdateChecksDisabled);
        }
    }

    [Fact]
    public void VersionTextFollowsItsRules()
    {
        Assert.Equal(new Version(1, 9, 0), VersionText.TryParse("v1.9.0"));
        Assert.Equal(new Version(1, 9, 0), VersionText.TryParse("1.9.0-beta1"));
        Assert.Equal(new Version(2, 0), VersionText.TryParse("2"));
        Assert.Null(VersionText.TryParse("latest"));
        // Normalize fills the missing part with zero, so 1.9 becomes 1.9.0.0.
        Assert.Equal(new Version(1, 9, 0, 0), VersionText.Normalize(VersionText.TryParse("1.9")!));
    }
}
