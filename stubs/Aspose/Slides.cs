// Stand-in for Aspose.Slides (and Aspose.Slides.Pptx), a paid library that is not served here.
// It has only the members that the action providers call. Its licence always refuses, so
// nothing past SetLicense runs.
using System;
using System.Drawing.Printing;
using System.IO;

namespace Aspose.Slides
{
    /// <summary>
    /// Refuses every licence: no key is made for it and none is let through.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The licence '" + licenseName + "' was refused: this is a stand-in for Aspose.Slides, which is not installed.");
        }
    }

    /// <summary>
    /// A .ppt presentation; the stand-in cannot render or print it.
    /// </summary>
    public class Presentation
    {
        public Presentation(Stream stream)
        {
        }

        public void Print(PrinterSettings printerSettings)
        {
            throw new NotSupportedException("Aspose.Slides is not installed: presentations cannot be printed.");
        }
    }
}

namespace Aspose.Slides.Pptx
{
    /// <summary>
    /// A .pptx presentation; the stand-in cannot render or print it.
    /// </summary>
    public class PresentationEx
    {
        public PresentationEx(Stream stream)
        {
        }

        public void Print(PrinterSettings printerSettings)
        {
            throw new NotSupportedException("Aspose.Slides is not installed: presentations cannot be printed.");
        }
    }
}
