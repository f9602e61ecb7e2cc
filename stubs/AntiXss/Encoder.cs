// Working replacement for Microsoft.Security.Application.Encoder (AntiXSS), which is not served
// here: only JavaScriptEncode, the member that the action providers call.
using System.Text;

namespace Microsoft.Security.Application
{
    public static class Encoder
    {
        /// <summary>
        /// Returns the text as a quoted JavaScript string literal. Letters, digits, space, comma,
        /// full stop and underscore stay; every other character is escaped, so nothing in the text
        /// can end the string or the script around it.
        /// </summary>
        public static string JavaScriptEncode(string input)
        {
            StringBuilder result = new StringBuilder("'");
            foreach (char c in input ?? string.Empty)
            {
                if (char.IsLetterOrDigit(c) && c < 128 || c == ' ' || c == ',' || c == '.' || c == '_')
                {
                    result.Append(c);
                }
                else if (c < 256)
                {
                    result.AppendFormat("\\x{0:x2}", (int)c);
                }
                else
                {
                    result.AppendFormat("\\u{0:x4}", (int)c);
                }
            }
            return result.Append("'").ToString();
        }
    }
}
