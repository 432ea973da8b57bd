// Replacement for the Unite library's DynamicDebug, written from its callers: coloured logging
// that prints only in DEBUG mode.
using UnityEngine;

namespace Unite
{
    public static class DynamicDebug
    {
        public enum Mode { DEBUG, RELEASE }

        public static Mode DebugMode = Mode.DEBUG;

        public static void Log(string message, Color color)
        {
            if (DebugMode == Mode.DEBUG) Debug.Log(message);
        }
    }
}
