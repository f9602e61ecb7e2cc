using System;
using Ganss.Xss;

namespace Cybevex.Common
{
    /// <summary>
    /// Helpers for HTML that comes from the design or from answers.
    /// </summary>
    public static class HtmlParsing
    {
        /// <summary>
        /// Removes every construct that could run script from the HTML, keeping safe markup.
        /// </summary>
        public static string Sanitize(string html)
        {
            return new HtmlSanitizer().Sanitize(html);
        }
    }
}
