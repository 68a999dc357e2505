// A stand-in for BepInEx, written for this project: a named log source that writes to the console.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        // One line: the level, the source's name and the text.
        private void Write(string level, object data)
        {
            Console.Out.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }
    }
}
