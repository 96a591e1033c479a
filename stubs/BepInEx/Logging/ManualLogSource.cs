// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
using System;

namespace BepInEx.Logging
{
    /// <summary>Prints each message as one line to Console.Out: "[Info   :Source] text".</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        void Write(string level, object data) =>
            Console.Out.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
    }
}
