/*
 * Holds one diagnostic result with a severity level, title and optional detail, and renders it as
 * a marked line with detail lines indented.
 */
using System;

namespace CalsaTro.Addin
{
    enum Level { Ok, Info, Warning, Error, Fixed }

    sealed class Finding
    {
        public Level Level;
        public string Title;
        public string Detail;
        public override string ToString() { return Mark(Level) + " " + Title + (string.IsNullOrEmpty(Detail) ? "" : "\n    " + Detail.Replace("\n", "\n    ")); }
        /// <summary>
        /// Error, and any value outside the named cases, gets the default cross mark.
        /// </summary>
        public static string Mark(Level level) { switch (level) { case Level.Warning: return "⚠"; case Level.Info: return "•"; case Level.Fixed: return "↻"; case Level.Ok: return "✓"; default: return "✗"; } }
    }
}
