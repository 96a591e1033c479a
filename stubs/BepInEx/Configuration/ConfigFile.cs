// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A ".cfg" file of "[Section]" headers and "Key = Value" lines. Values read from the file stay
    /// as orphans until their key is bound; Save writes bound entries, then orphans, by section.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly List<ConfigDefinition> _order = new List<ConfigDefinition>();
        readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        readonly List<ConfigDefinition> _orphanOrder = new List<ConfigDefinition>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Read();
            // Here the file is rewritten whenever saveOnInit is true; BepInEx's own ConfigFile
            // saves on creation only when the file does not exist yet.
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntryBase this[string section, string key] => _entries[new ConfigDefinition(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Returns the entry already bound to section/key unchanged, or creates it.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out var existing))
                return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries.Add(definition, entry);
            _order.Add(definition);
            if (_orphans.TryGetValue(definition, out var text))
            {
                _orphans.Remove(definition);
                _orphanOrder.Remove(definition);
                entry.SetSerializedValue(text);
            }
            Save();
            return entry;
        }

        public void Save()
        {
            var items = _order.Select(d => (d, entry: _entries[d], text: (string)null))
                .Concat(_orphanOrder.Select(d => (d, entry: (ConfigEntryBase)null, text: _orphans[d])));
            var sb = new StringBuilder();
            // Sections are written in first-bound order with no header; BepInEx's own Save sorts
            // sections by name and first writes comment lines naming the owning plug-in.
            foreach (var section in items.GroupBy(i => i.d.Section))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var (d, entry, orphan) in section)
                {
                    var text = orphan;
                    if (entry != null)
                    {
                        if (entry.Description.Description.Length > 0)
                            foreach (var line in entry.Description.Description.Replace("\r\n", "\n").Split('\n'))
                                sb.Append("## ").Append(line).Append('\n');
                        sb.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(ConfigEntryBase.ToText(entry.DefaultValue)).Append('\n');
                        text = entry.GetSerializedValue();
                    }
                    sb.Append(d.Key).Append(" = ").Append(text).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        void Read()
        {
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var eq = line.IndexOf('=');
                if (eq < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                if (!_orphans.ContainsKey(definition)) _orphanOrder.Add(definition);
                _orphans[definition] = line.Substring(eq + 1).Trim();
            }
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            _order.Select(d => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(d, _entries[d])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
