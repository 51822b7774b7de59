/*
 * Compile-time build metadata: the version parts, build number, source revision and branch,
 * product naming, product and support links, and the moment the build was made.
 */
using System;

public static class BuildConsts
{
    public const string Version = "3.12.0";
    public const string VersionStage = "";
    public const string BuildNumber = "5251";
    public const string Product = "Quavezo";
    public const string Company = "Quavezo Software Solutions FZE";
    public const string Copyright = "Copyright © 2012-2026 Quavezo Software Solutions FZE";
    public const string GitVersion = "46c6676cea29a40077eec9f63633e79a35f48988";
    public const string GitBranch = "release-3.12";
    public const string AssemblyVersion = "3.12.0.5251";
    /// <summary>
    /// Made from AssemblyVersion, then the branch name after a hyphen, then the first seven
    /// characters of GitVersion after a plus sign.
    /// </summary>
    public const string AssemblyInformationalVersion = "3.12.0.5251-release-3.12+46c6676";
    public const string ProductUrl = "www.product.example";
    public const string SupportUrl = "https://support.example/help-center";
    /// <summary>
    /// This is static readonly rather than const because C# has no DateTime constants. Its Kind is
    /// Unspecified, so no time zone is attached.
    /// </summary>
    public static readonly DateTime BuildDate = new DateTime(2026, 5, 18, 3, 10, 30);
}
