// A stand-in for BepInEx, written for this project: a plugin's config file and its entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    // Says which values a setting may take.
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
        }

        public abstract bool IsValid(object value);
    }

    // Only the listed values are accepted.
    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            AcceptableValues = acceptableValues;
        }

        public T[] AcceptableValues { get; }

        public override bool IsValid(object value) => value is T v && AcceptableValues.Contains(v);
    }

    // A setting's text, its acceptable values and free tags.
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }

        // Must stay a get-only auto-property: the plugin writes its backing field.
        public ConfigDescription Description { get; }

        public event EventHandler SettingChanged;

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);

        // The value as written in the file, and read back from it.
        internal abstract string Text { get; }
        internal abstract void Load(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                // A refused value, or the same value, changes nothing.
                if (!Accepts(value) || EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                ConfigFile.Save();
                OnSettingChanged();
            }
        }

        // Numbers in the invariant culture; floats read back equal.
        internal override string Text => value is bool b ? (b ? "true" : "false")
            : value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        // A text that does not parse, or is refused, leaves the value as it is.
        internal override void Load(string text)
        {
            var inv = CultureInfo.InvariantCulture;
            var type = typeof(T);
            try
            {
                var read = (T)(type == typeof(string) ? text
                    : type == typeof(float) ? float.Parse(text, NumberStyles.Float, inv)
                    : type == typeof(double) ? double.Parse(text, NumberStyles.Float, inv)
                    : type.IsEnum ? Enum.Parse(type, text, true)
                    : Convert.ChangeType(text, type, inv));
                if (Accepts(read))
                {
                    value = read;
                }
            }
            catch (Exception)
            {
            }
        }

        private bool Accepts(T v) => Description?.AcceptableValues == null || Description.AcceptableValues.IsValid(v);
    }

    // One plugin's settings, kept in a file of [section] and key = value lines.
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        // Lines from the file that no entry is bound to yet.
        private readonly Dictionary<(string, string), string> loose = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            string section = "";
            var lines = File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0];
            foreach (var line in lines.Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (eq > 0 && !line.StartsWith("#"))
                {
                    // A key given twice keeps its last value.
                    loose[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            var old = entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (old != null)
            {
                return (ConfigEntry<T>)old;
            }
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (loose.Remove((section, key), out string text))
            {
                entry.Load(text);
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        // Writes every bound entry under its section. Unbound lines stay in memory only.
        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in entries.Select(e => e.Section).Distinct())
            {
                text.Append('[').Append(section).Append("]\n");
                foreach (var entry in entries.Where(e => e.Section == section))
                {
                    text.Append('\n');
                    string about = entry.Description?.Description;
                    if (!string.IsNullOrEmpty(about))
                    {
                        text.Append("# ").Append(about.Replace("\n", "\n# ")).Append('\n');
                    }
                    text.Append(entry.Key).Append(" = ").Append(entry.Text).Append('\n');
                }
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
