// Stand-in for UnityEngine (headless): Debug writes to the console (standard output).
using System;

namespace UnityEngine {
    /// <summary>
    /// Every level goes to standard output and is told apart only by a text prefix, while Unity
    /// tags each message with its own log type.
    /// </summary>
    public static class Debug {
        public static void Log(object message) {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message) {
            Console.Out.WriteLine("Warning: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogError(object message) {
            Console.Out.WriteLine("Error: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogException(Exception exception) {
            Console.Out.WriteLine("Exception: " + exception);
        }
    }
}
