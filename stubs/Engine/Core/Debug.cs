// Stand-in for Unity's Debug (UnityEngine): log lines go to EngineHost.log.
namespace UnityEngine
{
    public static class Debug
    {
        internal static string text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { EngineHost.write(text(message)); }
        public static void LogError(object message) { EngineHost.write("Error: " + text(message)); }
    }
}
