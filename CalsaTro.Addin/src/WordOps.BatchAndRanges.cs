using System;
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Late-bound wrapper around the Word Application object, so RecordedMacros never
    /// reference microsoft.office.interop.word. Mirrors the macro's helper procedures.
    /// </summary>
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Runs a block of find-and-replace work as a single, named edit: recorded as one
        /// Ctrl+Z entry, with screen updating paused for the duration and the status bar
        /// cleared afterwards.
        /// </summary>
        public T Batch<T>(string name, Func<T> work)
        {
            dynamic record = null;
            // If the undo record can't be obtained or started, the work still runs, just without
            // being grouped into one undo entry.
            try { record = app.UndoRecord; record.StartCustomRecord("CALSATRO: " + name); }
            catch { record = null; }
            app.ScreenUpdating = false;
            try { return work(); }
            finally
            {
                // Screen updating is restored even when work throws.
                app.ScreenUpdating = true;
                // Errors here are swallowed so an exception thrown by work is not replaced.
                try { if (record != null) record.EndCustomRecord(); } catch { }
                try { app.StatusBar = ""; } catch { }
            }
        }

        /// <summary>
        /// A heartbeat for the loops that walk the document from C#: shows the step on
        /// Word's status bar and passes it on to the busy indicator.
        /// </summary>
        private void Progress(string text)
        {
            // A status bar failure still lets the busy indicator update.
            try { app.StatusBar = "CALSATRO: " + text + "..."; } catch { }
            BusyIndicator.Status(text);
        }

        // ---- Range plumbing (the macro's Resolve / NextOf / Paragraphs) ---------------

        /// <summary>
        /// The next object along: paragraph → the following paragraph, range → the
        /// following range of the same unit.
        /// </summary>
        private static object NextOf(dynamic p) => p.Next();

        /// <summary>
        /// Iterates over every paragraph in the range whose START is inside it — a
        /// paragraph that merely spills past the range's end still counts.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<object> Paragraphs(dynamic range)
        {
            // End is read once, so edits made while iterating don't move the stopping point.
            int end = (int)range.End;
            dynamic p = range.Paragraphs.First;
            while (p != null)
            {
                // A paragraph starting exactly at the range's end is excluded.
                if ((int)p.Range.Start >= end) yield break;
                BusyIndicator.KeepAlive();
                yield return p;
                // The walk ends when Next() yields null after the last paragraph.
                p = p.Next();
            }
        }

        private static bool InTable(dynamic r) => (bool)r.Information(WithInTable);

        /// <summary>A range's text with Word's paragraph / cell marks trimmed off.</summary>
        private static string CleanText(dynamic r)
            => ((string)r.Text ?? "").TrimEnd('\r', '\a', '\f', '\v');
    }
}
