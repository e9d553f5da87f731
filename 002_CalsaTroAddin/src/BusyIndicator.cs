using System;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    internal static class BusyIndicator
    {
        public static IDisposable Show(IWin32Window owner, string what, int delayMs = 400) { return null; }
        public static int ShownCount { get; }
        public static void Status(string text) { }
        public static void KeepAlive() { }
        public static void Snapshot(string pngPath, string title, string status) { }
    }
}
