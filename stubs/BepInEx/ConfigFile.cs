// Small working replacement for the BepInEx settings file: Bind reads a setting saved in the file
// as "key = value" under "[section]", and writes the file back with every bound setting, its
// description and its value, for the user to edit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string _path;
        // Saved values by "section\nkey", as read from the file when it was opened.
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<Setting> _bound = new List<Setting>();

        private sealed class Setting
        {
            public string Section;
            public string Key;
            public string Description;
            public object Value;
        }

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) { return; }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals < 0) { continue; }
                _saved[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        /// <summary>The saved value when the file has one that can be read, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            string text;
            T value;
            if (!_saved.TryGetValue(section + "\n" + key, out text) || !TryParse(text, out value))
            {
                value = defaultValue;
            }
            var entry = new ConfigEntry<T>(value, configDescription.AcceptableValues);
            _bound.Add(new Setting
            {
                Section = section,
                Key = key,
                Description = configDescription.Description,
                Value = entry.Value
            });
            Save();
            return entry;
        }

        private void Save()
        {
            var text = new StringBuilder();
            // Sections in the order they were first bound.
            foreach (IGrouping<string, Setting> section in _bound.GroupBy(s => s.Section))
            {
                text.Append("[").Append(section.Key).Append("]\n");
                foreach (Setting setting in section)
                {
                    // Only the description goes above each key, after a single '#'. BepInEx writes
                    // the description after '##' and adds lines for the setting's type, default
                    // value and acceptable values.
                    text.Append("\n# ").Append(setting.Description).Append("\n");
                    text.Append(setting.Key).Append(" = ").Append(Convert.ToString(setting.Value, CultureInfo.InvariantCulture)).Append("\n");
                }
                text.Append("\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }

        // Enums by name, numbers in the invariant culture.
        private static bool TryParse<T>(string text, out T value)
        {
            object parsed = null;
            Type type = typeof(T);
            bool flag;
            int whole;
            float number;
            if (type == typeof(string)) { parsed = text; }
            else if (type.IsEnum && Enum.IsDefined(type, text)) { parsed = Enum.Parse(type, text); }
            else if (type == typeof(bool) && bool.TryParse(text, out flag)) { parsed = flag; }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)) { parsed = whole; }
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) { parsed = number; }
            value = parsed == null ? default(T) : (T)parsed;
            return parsed != null;
        }
    }

    /// <summary>
    /// Value has only a getter in this stub, unlike BepInEx, whose ConfigEntry&lt;T&gt;.Value can
    /// also be set from code and then saved.
    /// </summary>
    public sealed class ConfigEntry<T>
    {
        private readonly T _value;

        internal ConfigEntry(T value, AcceptableValueBase acceptableValues)
        {
            _value = acceptableValues == null ? value : (T)acceptableValues.Clamp(value);
        }

        /// <summary>Kept inside the entry's acceptable range, where it has one.</summary>
        public T Value { get { return _value; } }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        internal override object Clamp(object value)
        {
            if (_min.CompareTo(value) > 0) { return _min; }
            if (_max.CompareTo(value) < 0) { return _max; }
            return value;
        }
    }
}
