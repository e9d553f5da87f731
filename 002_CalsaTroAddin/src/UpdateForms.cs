using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed class UpdateReadyForm : KsDialog
    {
        public enum Choice { Later, Now }
        public UpdateReadyForm(UpdateManifest m) : base("Cập nhật", "Có phiên bản mới", null) { }
        public Choice Result { get; private set; }
    }

    internal static class ProgressForm<T>
    {
        public static T Run(IWin32Window owner, string title, Func<IProgress<string>, CancellationToken, Task<T>> work) { return default(T); }
        public static T Run(IWin32Window owner, string title, string message, Func<IProgress<string>, CancellationToken, Task<T>> work, bool canCancel) { return default(T); }
    }
}
