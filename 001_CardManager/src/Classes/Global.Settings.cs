using System.Globalization;
using System.Runtime.CompilerServices;
using libSmartCard;

namespace CardManager.Classes
{
    public partial class Global
    {
        /// <summary>
        /// The app's settings, kept in one plain file (name=value lines) in the app's data folder: read at the start (App),
        /// written when the Settings page is left (Program.ConfigurationSave). It is also the store of VersionInformation's
        /// settings flags. Load applies the language and the extended-length flag that libSmartCard's Send reads.
        /// </summary>
        public static class AppGlobalSettings
        {
            private static readonly Dictionary<string, string> values = new();

            public static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CardManager", "settings.ini");

            /// <summary>The stored text of a setting; null when it was never set.</summary>
            public static string ReadValue(string name) => values.TryGetValue(name, out string value) ? value : null;

            private static bool Flag(bool byDefault, [CallerMemberName] string name = null) => ReadValue(name) is string v ? v == bool.TrueString : byDefault;
            private static void Set(object value, [CallerMemberName] string name = null) => values[name] = Convert.ToString(value, CultureInfo.InvariantCulture);

            /// <summary>UI culture name (one of SettingsViewModel.ValidLanguages); null: the app's default.</summary>
            public static string Language { get => ReadValue(nameof(Language)); set => Set(value); }
            public static bool LockMenu { get => Flag(false); set => Set(value); }
            /// <summary>Use the reader's PIN pad by default (read by the PIN handling page).</summary>
            public static bool UsePinPad { get => Flag(false); set => Set(value); }
            public static bool OnlyMSCPCerts { get => Flag(false); set => Set(value); }
            public static bool OnlineCertCheck { get => Flag(true); set => Set(value); }
            /// <summary>Extended-length APDUs (libSmartCard's SmartCard.ExtendedLength, read by its Send).</summary>
            public static bool ExtendedLength { get => SmartCard.ExtendedLength; set => Set(SmartCard.ExtendedLength = value); }

            /// <summary>Reads the settings file, if there is one, and applies the language and the extended-length flag.</summary>
            public static void Load()
            {
                values.Clear();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                        if (line.IndexOf('=') is int i and > 0) values[line[..i]] = line[(i + 1)..];
                SmartCard.ExtendedLength = Flag(true, nameof(ExtendedLength));
                if (Language != null) LocalizationResourceManager.Instance.SetCulture(new CultureInfo(Language));
            }

            public static void Save()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(v => v.Key + "=" + v.Value));
            }
        }
    }
}
