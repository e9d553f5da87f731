/*
 * Creates a new Word document of a requested type by calling Word through late binding. A draft is
 * built from the rule pack and document info before Word is touched. All formatting then runs
 * inside one named Batch step: page setup, Normal style, print view, layout of the draft, a
 * Vietnamese language tag, page numbers, and a jump to the first blank. The status bar is updated
 * afterwards.
 */
using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Drives Word via late binding so the add-in has no Microsoft.Office.Interop dependency;
    /// the <c>dynamic</c> calls go through the DLR's late binding over Word's COM members.
    /// </summary>
    internal sealed partial class WordOps
    {
        /// <summary>
        /// These are the plain integer values handed to Word's late-bound members, because there is
        /// no interop assembly to supply enum types.
        /// </summary>
        private const int Vietnamese = 1066;
        private const int ViewPrint = 3;
        public const int AlignLeft = 0;
        public const int AlignCenter = 1;
        public const int AlignRight = 2;
        public const int AlignJustify = 3;
        private const int WithInTable = 12;
        private const int BorderTop = -1;
        private const int LineStyleSingle = 1;
        private const int LineWidth050 = 4;
        private const int FieldPage = 33;
        private const int ReplaceAll = 2;
        private const int FindStop = 0;
        private const int CollapseEnd = 0;
        private const int CollapseStart = 1;
        private const int LineSpaceSingle = 0;
        private const int LineSpaceExactly = 4;
        private const int LineSpaceMultiple = 5;
        private const int StyleNormal = -1;
        private const int UpperCase = 1;

        /// <summary>
        /// The Word application object is dynamic, so a mistyped member name only fails at runtime,
        /// when that call actually runs.
        /// </summary>
        private readonly dynamic app;
        private readonly Settings settings;
        private readonly RulePack pack;

        private const int SectionBreakNextPage = 2;
        private const int PageBreak = 7;
        public const int CaseLower = 0;
        public const int CaseUpper = 1;
        public const int CaseTitleWord = 2;
        public const int CaseSentence = 4;
        private const int RowHeightAuto = 0;
        private const int AutoFitContent = 1;
        private const int AutoFitWindow = 2;
        private const int EndOfRangeRowNumber = 14;
        private const int ShapeLine = 9;
        private const int ActiveEndPageNumber = 3;
        private const int GoToPage = 1;
        private const int GoToAbsolute = 1;
        private const int HfPrimary = 1;
        private const int HfFirst = 2;
        private const int HfEven = 3;
        private const string TocBlock = "KsToc";
        private const int OutlineBody = 10;
        private const int StyleToc1 = -20;
        private const int TabRight = 2;
        private const int LeaderDots = 1;
        private const int LeaderNone = 0;
        private const int FieldEmpty = -1;
        private const int FieldTocEntry = 9;
        private const int BorderLeft = -2;
        private const int BorderBottom = -3;
        private const int BorderRight = -4;

        // --- document creation ---

        public object CreateDocument(DocType type, DocInfo info)
        {
            // The draft is built first. If DocTemplates.Build throws, no Word document has been
            // added yet.
            DocDraft draft = DocTemplates.Build(type, pack, info, DateTime.Now.Year);
            dynamic doc = app.Documents.Add();
            // The lambda returns 0 only to fit Batch<int>, and the result is discarded. The
            // caption is a Vietnamese label plus the type name in lowercase.
            Batch<int>("Tạo " + type.Name.ToLowerInvariant(), () =>
            {
                ApplyPageSetup(doc);
                SetNormalStyle(doc);
                // The empty catch keeps a missing window or view from stopping document creation.
                try { doc.ActiveWindow.View.Type = ViewPrint; } catch { }

                Layout(doc, type, info, draft);

                // Explicitly tag the whole document as Vietnamese regardless of the
                // machine's UI/default language settings.
                try { doc.Content.LanguageID = Vietnamese; } catch { }

                // Only Position is copied into a fresh options object, so every other numbering
                // option stays at its default. A null PageNumbering falls back to a
                // default-constructed object's Position.
                PageNumberOptions pn = new PageNumberOptions { Position = (settings.PageNumbering ?? new PageNumberOptions()).Position };
                ApplyPageNumbers(doc, pn);

                SelectFirstBlank(doc);  // straight into the first ... blank
                return 0;
            });
            // This runs after the batch, and any failure is ignored. The message tells the user to
            // replace the "..." marks with real content.
            try { app.StatusBar = "CALSATRO: đã tạo " + type.Name.ToLowerInvariant() + " theo " + pack.ShortName + ". Thay các dấu ... bằng nội dung thực tế."; } catch { }
            return doc;
        }

    }
}
