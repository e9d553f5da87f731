using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed class TocForm : KsDialog
    {
        public TocForm(List<TocEntry> entries, TocOptions options, bool hasToc, bool isParty)
            : base("Mục lục tự động", "Mục lục tự động", null, 720, 400) { Options = options; Entries = entries; }
        public TocOptions Options { get; private set; }
        public IList<TocEntry> Entries { get; private set; }
    }
}
