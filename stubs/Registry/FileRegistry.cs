// Stands in for the Windows registry outside Windows: the values the CardManager CSP pages read and write
// (CardManager.HelperClass uses Microsoft.Win32.Registry on Windows and this class elsewhere).
// The values live in a text file in the .reg format: a "[HKEY_LOCAL_MACHINE\...]" line opens a key, then one value a
// line, "Name"=dword:0000000a (an int) or "Name"="text" (a string; bool is stored as "True"/"False", as
// Registry.SetValue does). The file: $CARDMANAGER_REGISTRY, else CardManager/registry.reg in the user's app data.
namespace RegistryStandIn;

public static class FileRegistry
{
    public static string FilePath => Environment.GetEnvironmentVariable("CARDMANAGER_REGISTRY")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "CardManager", "registry.reg");

    /// <summary>The value (boxed int for a dword, string otherwise), or null when the key or value is absent.</summary>
    public static object GetValue(string keyName, string valueName)
        => Load().TryGetValue(Key(keyName), out var k) && k.TryGetValue(valueName ?? "", out var v) ? v : null;

    /// <summary>Creates the key if needed and stores the value: an int as dword, anything else as its string.</summary>
    public static void SetValue(string keyName, string valueName, object value)
    {
        var all = Load();
        if (!all.TryGetValue(Key(keyName), out var k)) all[Key(keyName)] = k = new(StringComparer.OrdinalIgnoreCase);
        k[valueName ?? ""] = value is int ? value : value?.ToString();
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
        File.WriteAllLines(FilePath, all.SelectMany(e => e.Value.Select(v => "\"" + v.Key + "\"=" + (v.Value is int i ? "dword:" + i.ToString("x8") : "\"" + v.Value + "\""))
            .Prepend("[" + e.Key + "]").Append("")).Prepend("").Prepend("Windows Registry Editor Version 5.00"));
    }

    static string Key(string k) => k.TrimEnd('\\');

    static Dictionary<string, Dictionary<string, object>> Load()
    {
        var all = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, object> cur = null;
        foreach (var line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : Array.Empty<string>())
        {
            var l = line.Trim();
            if (l.StartsWith('[') && l.EndsWith(']'))
            {
                if (!all.TryGetValue(Key(l[1..^1]), out cur)) all[Key(l[1..^1])] = cur = new(StringComparer.OrdinalIgnoreCase);
            }
            else if (cur != null && l.StartsWith('"') && l.IndexOf("\"=", 1) > 0)
            {
                int q = l.IndexOf("\"=", 1);
                string v = l[(q + 2)..];
                cur[l[1..q]] = v.StartsWith("dword:") ? Convert.ToInt32(v[6..], 16) : v.Trim('"');
            }
        }
        return all;
    }
}
