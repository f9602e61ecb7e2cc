using System;

namespace Cybevex.License
{
    /// <summary>
    /// Sets the licences of the document libraries.
    /// </summary>
    public static class LicenseOptions
    {
        /// <summary>
        /// The licence file, the same one that EmailAction names.
        /// </summary>
        public const string LicenseFile = "Aspose.Total.lic";

        /// <summary>
        /// Sets the Aspose.Words and Aspose.Slides licences; throws when either is refused.
        /// </summary>
        public static void SetLicense()
        {
            new Aspose.Words.License().SetLicense(LicenseFile);
            new Aspose.Slides.License().SetLicense(LicenseFile);
        }
    }
}
