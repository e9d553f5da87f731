using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Counts of one standardize run, shown in the result dialog.</summary>
    internal sealed class FormatStats
    {
        public int Paragraphs;
        public int Body;
        public int FontsFixed;
        public int SpacingFixed;
        // Paragraphs left in a TCVN3/VNI font for "Chuyển mã Unicode".
        public int Tcvn3Skipped;
        // The page-numbering message, or null when no numbers were added.
        public string PageNumbers;
    }

    /// <summary>Outline levels for SetHeadingLevel; NotHeading is Word's body-text level.</summary>
    internal static class WdHeading
    {
        public const int Level1 = 1, Level2 = 2, Level3 = 3, NotHeading = 10;
    }

    // The names the dialogs and self-tests give to PageNumberOptions' int constants.
    internal static class PageNumberMode
    {
        public const int AllPages = PageNumberOptions.FromStart, All = PageNumberOptions.FromStart;
        public const int FromPage = PageNumberOptions.SkipFirstPages, From = PageNumberOptions.SkipFirstPages;
        public const int TwoParts = PageNumberOptions.TwoParts, TwoSections = PageNumberOptions.TwoParts;
    }

    internal static class PageNumberPosition
    {
        public const int HeaderCenter = PageNumberOptions.TopCenter, FooterCenter = PageNumberOptions.BottomCenter, FooterRight = PageNumberOptions.BottomRight;
    }

    internal static class NumberPosition
    {
        public const int BottomCenter = PageNumberOptions.BottomCenter, BottomRight = PageNumberOptions.BottomRight;
    }

    internal static class PageNumberStyle
    {
        public const int Arabic = PageNumberOptions.Arabic, RomanLower = PageNumberOptions.LowerRoman;
    }
}
