/*
 * Parses an INI file once, in the constructor, into case-insensitive dictionaries of sections and
 * values, and answers every read from memory. Lookups pass from the INIFile indexer to INISection
 * to INIValue, and each step yields an empty object rather than null. So a missing file, section
 * or value ends as "" and GetValue<T> gives the default. SetValue updates the dictionaries, then
 * rewrites the whole file from them, dropping any lines the parser skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace JaltaVan.Configuration
{
    /// <summary>
    /// Settings read from an INI file of [Section] and name=value lines; names match
    /// case-insensitively. A missing file, section or value reads as empty.
    /// </summary>
    public class INIFile : ISettingsStorage
    {
        private readonly string path;
        /// <summary>
        /// OrdinalIgnoreCase merges [settings] and [Settings] into one section, whose key keeps the
        /// spelling first added.
        /// </summary>
        private readonly Dictionary<string, INISection> sections = new Dictionary<string, INISection>(StringComparer.OrdinalIgnoreCase);

        public INIFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            INISection current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Only equals > 0 makes a value line, so "=x" is skipped. Any later '=' stays in
                // the value: "a=b=c" gives name a and value b=c.
                int equals = line.IndexOf('=');
                // Headers are tested first, so "[a=b]" names a section. A repeated header merges
                // into the existing section, and a repeated name overwrites the earlier value.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = Section(line.Substring(1, line.Length - 2).Trim());
                else if (current != null && equals > 0)
                    current.Values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public INISection this[string SectionName]
        {
            get
            {
                INISection section;
                // An unknown name yields a new empty section that is not stored.
                return sections.TryGetValue(SectionName, out section) ? section : new INISection();
            }
        }

        private INISection Section(string SectionName)
        {
            if (!sections.ContainsKey(SectionName))
                sections[SectionName] = new INISection();
            return sections[SectionName];
        }

        public string GetValue(string SectionName, string ValueName, string DefaultValue)
        {
            return this[SectionName][ValueName].GetValue<string>(DefaultValue);
        }

        public string SetValue(string SectionName, string ValueName, string newValue)
        {
            // This is read before the write, so the result is "" when the value did not exist.
            string old = this[SectionName][ValueName].Value;
            Section(SectionName).Values[ValueName] = newValue;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, INISection> section in sections)
            {
                lines.Add("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> value in section.Value.Values)
                    lines.Add(value.Key + "=" + value.Value);
            }
            File.WriteAllLines(path, lines);
            return old;
        }

        public IEnumerable<string> GetValueNames(string Section)
        {
            return this[Section].Values.Keys;
        }

        public IEnumerable<string> GetSectionNames(string Section)
        {
            return sections.Keys;
        }
    }

    /// <summary>
    /// One [Section] of an INIFile; a missing value reads as empty.
    /// </summary>
    public class INISection
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public INIValue this[string ValueName]
        {
            get
            {
                string value;
                return new INIValue(Values.TryGetValue(ValueName, out value) ? value : "");
            }
        }
    }

    public class INIValue
    {
        public INIValue(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// The value converted to T, or DefaultValue when it is missing or empty.
        /// </summary>
        public T GetValue<T>(T DefaultValue)
        {
            if (Value.Length == 0)
                return DefaultValue;
            // Parses with the invariant culture, so "1.5" reads the same on any machine. Text that
            // doesn't convert, such as "abc" read as int, throws instead of giving DefaultValue.
            return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
