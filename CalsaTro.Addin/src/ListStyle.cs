/*
 * Creates the details-view ListView with the fixed look that the chain lists share.
 */
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    /// <summary>One look for the chain lists.</summary>
    static class ListStyle
    {
        public static ListView Make(int x, int y, int w, int h)
        {
            // The 1×26 SmallImageList sets the row height to 26 px in Details view, while the 1 px
            // width adds no visible icon space.
            return new ListView
            {
                Left = x, Top = y, Width = w, Height = h,
                View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false,
                BorderStyle = BorderStyle.FixedSingle, Font = Theme.Body,
                HeaderStyle = ColumnHeaderStyle.Nonclickable, GridLines = false,
                SmallImageList = new ImageList { ImageSize = new System.Drawing.Size(1, 26) }
            };
        }
    }
}
