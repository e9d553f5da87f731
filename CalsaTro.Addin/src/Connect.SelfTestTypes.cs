/*
 * Test helpers: one reads a section's page orientation as an int from a late-bound document, and
 * Scenario holds an output folder, sample issues and the add-in, forwarding calls to the add-in's
 * menu and UI builders or to SnapForm.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect
    {
        private sealed partial class SectionOrientationReader
        {
            public dynamic doc;

            /// <summary>
            /// Goes through the dynamic doc, so a bad index or missing member fails only at run
            /// time.
            /// </summary>
            internal int SectionOrientation(int i)
            {
                return (int)doc.Sections.Item(i).PageSetup.Orientation;
            }
        }

        private sealed class Scenario
        {
            public string folder;
            public List<Issue> sample;
            public Connect addin;

            public Scenario()
            {
            }

            /// <summary>
            /// Joins folder and name into one path, so folder must be set before this is called.
            /// </summary>
            internal void Snap(Form f, string name)
            {
                SnapForm(f, Path.Combine(folder, name));
            }

            internal List<Issue> Sample()
            {
                // ToList gives a new list, so callers can change it without changing sample.
                return sample.ToList();
            }

            internal string CustomUI()
            {
                return addin.GetCustomUI("Microsoft.Word.Document");
            }

            internal string LibraryMenu()
            {
                return addin.GetLibraryMenu(null);
            }

            internal string MyTemplates()
            {
                return addin.GetMyTemplates(null);
            }

            /// <summary>
            /// Both create-menu calls differ only in the FakeControl id passed.
            /// </summary>
            internal string CreateMenu()
            {
                return addin.GetCreateMenu(new FakeControl("mnuCreate"));
            }

            internal string HeaderCreateMenu()
            {
                return addin.GetCreateMenu(new FakeControl("hmnuCreate"));
            }

            internal string AgenciesMenu()
            {
                return addin.GetAgenciesMenu(null);
            }

            internal string SignersMenu()
            {
                return addin.GetSignersMenu(null);
            }

            internal string TitleMenu()
            {
                return addin.GetTitleMenu(null);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct Dialog
        {
            public string p;
        }
    }
}
