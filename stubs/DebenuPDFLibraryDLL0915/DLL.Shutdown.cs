// Stand-in for the rest of the PDF library's wrapper class, which no registry serves: only the
// list that RegisterForShutdown adds to.
using System.Collections.Generic;

namespace DebenuPDFLibraryDLL0915
{
    partial class DLL
    {
        private List<int> shutDownList = new List<int>();
    }
}
