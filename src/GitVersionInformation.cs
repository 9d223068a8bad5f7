/// <summary>
/// Holds version and source-control facts as public static string literals for other code to read
/// at run time. Nothing here computes them, so related values must be kept consistent by hand.
/// </summary>
internal static class GitVersionInformation
{
    public static string Major = "1";
    public static string Minor = "3";
    public static string Patch = "2";
    public static string PreReleaseTag = "";
    public static string PreReleaseTagWithDash = "";
    public static string PreReleaseLabel = "";
    public static string PreReleaseNumber = "";
    public static string BuildMetaData = "";
    public static string BuildMetaDataPadded = "";
    public static string FullBuildMetaData = "Branch.master.Sha.2a4bbbaaf4afea7aae9ce3e9917a5ce7aeff1524";
    public static string MajorMinorPatch = "1.3.2";
    public static string SemVer = "1.3.2";
    public static string LegacySemVer = "1.3.2";
    public static string LegacySemVerPadded = "1.3.2";
    public static string AssemblySemVer = "1.3.2.0";
    public static string AssemblySemFileVer = "1.3.2.0";
    public static string FullSemVer = "1.3.2";
    /// <summary>
    /// Joins SemVer and FullBuildMetaData with a plus sign.
    /// </summary>
    public static string InformationalVersion = "1.3.2+Branch.master.Sha.2a4bbbaaf4afea7aae9ce3e9917a5ce7aeff1524";
    public static string BranchName = "master";
    public static string Sha = "2a4bbbaaf4afea7aae9ce3e9917a5ce7aeff1524";
    public static string ShortSha = "2a4bbba";
    public static string NuGetVersionV2 = "1.3.2";
    public static string NuGetVersion = "1.3.2";
    public static string NuGetPreReleaseTagV2 = "";
    public static string NuGetPreReleaseTag = "";
    public static string CommitsSinceVersionSource = "2";
    /// <summary>
    /// This is CommitsSinceVersionSource left-padded with zeros to four digits, so "2" becomes
    /// "0002".
    /// </summary>
    public static string CommitsSinceVersionSourcePadded = "0002";
    public static string CommitDate = "2021-06-24";
}
