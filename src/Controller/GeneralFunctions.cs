using System;
using System.IO;

namespace Cybevex.Controller
{
    public static class GeneralFunctions
    {
        /// <summary>
        /// Returns the temp folder path, ending in a separator.
        /// </summary>
        public static string GetTempFolder()
        {
            string path = Path.GetTempPath();
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
