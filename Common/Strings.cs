/*
 * Constant progress messages, content-type fragments and the CSS comment pattern that the crawler
 * reports and matches against. Formats entries are composite format strings whose numbered slots
 * are filled by string.Format. For example, CheckFiles takes a first position, a last position and
 * a total.
 */
using System.Text.RegularExpressions;

namespace Tool.Common
{
    #region 消息

    public static class Texts
    {
        public const string GetUrls = "Reading the URL list";
        public const string NothingLeft = "Nothing left to fetch";
        public const string ReadingLinks = "Reading links ";
        public const string Fetching = "Fetching ";
        public const string RoundDone = "Round written";
        public const string CollectLinks = "Collecting links";
        public const string GroupLinks = "Grouping links";
        public const string HtmlType = "text/html";
        public const string BinaryType = "application/octet-stream";
    }

    public static class StateTexts
    {
        public const string Loading = "Loading the store";
    }

    public static class Formats
    {
        public const string CheckFiles = "Checking files {0}~{1}/{2}";
        public const string ReadLinks = "Reading links of stored pages {0}/{1}";
        public const string Fetch = "Fetching {0}/{1}";
    }

    public static class ChildTexts
    {
        public const string Making = "New rows";
    }

    public static class WriteTexts
    {
        /// <summary>
        /// The caller appends a count, hence the trailing space; BatchWriter adds
        /// state.Objects.Count.
        /// </summary>
        public const string Writing = "Writing rows, known: ";
    }

    public static class Sg
    {
        public const string Hw = "Page scan stopped";
    }

    #endregion

    #region 类型

    public static class FileExtension
    {
        public const string Html = "html";
    }

    public static class ContentTypes
    {
        public const string Css = "text/css";
        /// <summary>
        /// This is a fragment rather than a full media type, so it can match
        /// application/octet-stream only by substring.
        /// </summary>
        public const string OctetStream = "octet-stream";
        public const string Download = "download";
    }

    public static class PageTypes
    {
        public const string Html = "text/html";
    }

    #endregion

    #region 正则

    public static class Patterns
    {
        public const string CssComment = @"/\*.*?\*/";
    }

    public static class PatternOptions
    {
        /// <summary>
        /// Compiled trades slower construction for faster repeated matching; IgnoreCase has no
        /// effect on this pattern's symbols.
        /// </summary>
        public const RegexOptions CssComment = RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled;
    }

    #endregion
}
