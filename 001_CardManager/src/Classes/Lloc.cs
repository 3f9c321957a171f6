namespace CardManager.Classes
{
    /// <summary>The other version's localized texts: this version has no string resources for its keys, so the given text.</summary>
    public static class Lloc
    {
        public static string L(string key, string text) => text;
    }
}
