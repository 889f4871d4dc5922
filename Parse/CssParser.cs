/*
 * Parses CSS text into an ExCSS Stylesheet after removing matches of the CssComment pattern and
 * trimming whitespace. Blank input counts as success and yields an empty sheet.
 */
using System;
using System.Text.RegularExpressions;
using ExCSS;
using Tool.Common;

namespace Tool.Parse {
    static class CssParser {
        internal static string CleanCss(string s) {
            return RegCss.Replace(s, "").Trim(new[] { ' ', '\t', '\r', '\n' });
        }

        internal static bool AsSheet(this string css, out Stylesheet sheet) {
            if (string.IsNullOrWhiteSpace(css)) {
                sheet = new StylesheetParser().Parse("");
                return true;
            }

            StylesheetParser parser = new StylesheetParser();
            try {
                sheet = parser.Parse(CleanCss(css));
                return true;
            } catch (Exception) {
                // On a parse exception the out sheet is still an empty stylesheet, so callers get
                // a usable sheet even when false is returned.
                sheet = new StylesheetParser().Parse("");
                return false;
            }
        }

        static readonly Regex RegCss = new Regex(Patterns.CssComment, PatternOptions.CssComment);
    }
}
