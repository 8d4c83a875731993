// Stand-in for UnityEngine.Debug: not the engine; only what the game calls.
// Prints to the console, without the rich-text tags (<color>, <b>, ...) Unity's console would draw.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly Regex richText = new Regex("</?(color|b|i|size)(=[^>]*)?>", RegexOptions.Compiled);

        static string Text(object message) => message == null ? "Null" : richText.Replace(message.ToString(), "");

        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + Text(message));
        public static void LogError(object message) => Console.WriteLine("[Error] " + Text(message));
        public static void LogException(Exception exception)
        {
            Host.Exceptions.Add(exception);
            Console.WriteLine("[Exception] " + exception);
        }
    }
}
