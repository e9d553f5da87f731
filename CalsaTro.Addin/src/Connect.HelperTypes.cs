/*
 * Builds ribbon button XML and defines small helper types: a control object carrying only an id
 * and an empty tag, a progress reporter that calls a delegate synchronously, and a holder for
 * documents, Word operations and page-number options.
 */
using System;
using System.Runtime.InteropServices;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        #region Helpers
        private static string MenuButton(string id, string label, string image, string prefix)
        {
            // The id joins prefix and id with two underscores, so prefix "pn" and id "go" give
            // id="pn__go"; only the label is XML-escaped, and a null image drops the imageMso
            // attribute.
            return "<button id=\"" + prefix + "__" + id + "\" label=\"" + EscapeXml(label) + "\""
                + (image == null ? "" : " imageMso=\"" + image + "\"")
                + " onAction=\"OnAction\" />";
        }
        #endregion

        public sealed class FakeControl
        {
            public FakeControl(string id)
            {
                Id = id;
            }

            public string Id { get; }

            public string Tag
            {
                // Tag is always empty, whatever id was given.
                get { return ""; }
            }
        }

        private sealed class SyncProgress : IProgress<string>
        {
            private readonly Action<string> action;

            public SyncProgress(Action<string> action)
            {
                this.action = action;
            }

            public void Report(string value)
            {
                // Runs the delegate directly on the reporting thread, rather than posting through
                // a captured synchronization context as Progress<T> does.
                action.Invoke(value);
            }
        }

        private sealed partial class PageNumberState
        {
            public object doc;
            public WordOps wordOps;
            public CalsaTro.Core.PageNumberOptions options;
            public WordOps wordOps2;
            public object doc2;
            public CalsaTro.Core.PageNumberOptions options2;
        }
    }
}
