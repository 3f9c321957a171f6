/*
 * Reads the assembly's informational version once when the type is first used.
 */
using System.Reflection;

namespace CardManager;
public static class BuildInfo
{
    private static string build = typeof(BuildInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
    /// <summary>
    /// For example, "1.2.0+abc" becomes "1.2.0".
    /// </summary>
    public static string Version = build.Contains('+') ? build[0..build.IndexOf("+")] : build;
}
