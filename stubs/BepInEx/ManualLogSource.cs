// Small working replacement for the BepInEx log source: one console line per message, with its
// level and the source's name.
using System;

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) { Log("Info", data); }

        public void LogError(object data) { Log("Error", data); }

        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }
    }
}
