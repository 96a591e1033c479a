// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
namespace BepInEx.Configuration
{
    /// <summary>A section/key pair; equal when both match (ordinal).</summary>
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public override bool Equals(object obj) =>
            obj is ConfigDefinition other && other.Section == Section && other.Key == Key;

        public override int GetHashCode() => Section.GetHashCode() * 31 + Key.GetHashCode();
    }
}
