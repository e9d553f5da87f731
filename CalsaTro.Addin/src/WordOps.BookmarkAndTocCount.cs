using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private static bool BookmarkExists(dynamic doc, string bookmark)
        {
            // Any exception from the call, not just a missing name, reports the bookmark as
            // absent.
            try { return (bool)doc.Bookmarks.Exists(bookmark); }
            catch { return false; }
        }

        public int TocCount => (int)Doc.TablesOfContents.Count;

        /// <summary>True if the string contains no letter or digit (pure bullet/blank paragraph).</summary>
        private static bool IsBulletText(string s) => !s.Any(char.IsLetterOrDigit);
    }
}
