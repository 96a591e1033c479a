// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        // An auto-property on purpose: the plug-in swaps its backing field by reflection.
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => ToText(BoxedValue);

        /// <summary>Parses text for SettingType and stores it; text that does not parse is ignored.</summary>
        public void SetSerializedValue(string value)
        {
            if (value == null) return;
            object parsed;
            try
            {
                if (SettingType == typeof(string)) parsed = value;
                else if (SettingType == typeof(bool)) parsed = bool.Parse(value.Trim());
                else if (SettingType.IsEnum) parsed = Enum.Parse(SettingType, value.Trim(), true);
                else parsed = Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException
                                      || e is OverflowException || e is InvalidCastException)
            {
                return;
            }
            BoxedValue = parsed;
        }

        /// <summary>bool as "true"/"false", enums by name, numbers in the invariant culture.</summary>
        internal static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable x: return x.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
