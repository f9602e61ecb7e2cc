// Stand-in for Aspose.Words, a paid library that is not served here. It has only the members
// that the action providers call. Its licence always refuses, so nothing past SetLicense runs.
using System;
using System.Drawing.Printing;
using System.IO;

namespace Aspose.Words
{
    /// <summary>
    /// Refuses every licence: no key is made for it and none is let through.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The licence '" + licenseName + "' was refused: this is a stand-in for Aspose.Words, which is not installed.");
        }
    }

    /// <summary>
    /// A Word document; the stand-in cannot render or print it.
    /// </summary>
    public class Document
    {
        public Document(Stream stream)
        {
        }

        public void Print(PrinterSettings printerSettings)
        {
            throw new NotSupportedException("Aspose.Words is not installed: documents cannot be printed.");
        }
    }
}
