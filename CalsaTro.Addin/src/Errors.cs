using System;

namespace CalsaTro.Addin
{
    /// <summary>A "please do X first" message, shown as information rather than as an error.</summary>
    internal class UserMessage : Exception
    {
        public UserMessage(string message) : base(message) { }
    }

    /// <summary>A failed update step; its message is shown to the user.</summary>
    internal class UpdateException : Exception
    {
        public UpdateException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Page margins in millimetres, with the layout switches the margin dialog offers.</summary>
    internal sealed class MarginOptions
    {
        public double Top, Bottom, Left, Right, Header, Footer;
        public bool Mirror, CurrentSectionOnly, Landscape;
    }

    /// <summary>What the insert dialog fills in: everything, only the signature, or only the title.</summary>
    internal enum InsertMode { All, Signature, Title }
}
