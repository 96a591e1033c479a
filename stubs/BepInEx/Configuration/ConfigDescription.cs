// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description) => Description = description ?? "";

        // An auto-property on purpose: the plug-in rewrites its backing field by reflection.
        public string Description { get; }
    }
}
