using System;
using System.IO;

namespace Tool.Common
{
    /// <summary>
    /// Crawl mode: given pages, URL list, whole site.
    /// </summary>
    public enum CrawlMode
    {
        Pages = 2,
        UrlList = 4,
        Site = 6
    }

    public enum FileKind
    {
        HTML
    }

    public static class Settings
    {
        /// <summary>
        /// Store folder, ending in a separator.
        /// </summary>
        public static string DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data") + Path.DirectorySeparatorChar;
        public static CrawlMode Mode = CrawlMode.Site;
        public static string[] PageExtensions = { "html", "htm", "shtml", "php", "asp", "aspx", "jsp" };
        public static string[] SheetExtensions = { "css" };
        public static string[] FileExtensions = { "zip", "rar", "7z", "gz", "pdf", "doc", "docx", "xls", "xlsx", "exe" };
    }

    public static class Gv
    {
        public static bool G;
        public static int MaxDepth;
        public static int MaxPages;
        /// <summary>
        /// Trial end date.
        /// </summary>
        public static DateTime A17;
        /// <summary>
        /// Registered.
        /// </summary>
        public static bool A19;
    }

    public class CrawlOptions
    {
        public static readonly CrawlOptions Current = new CrawlOptions();
        /// <summary>
        /// Record linked files (type 3).
        /// </summary>
        public bool RecordFiles = true;
    }

    /// <summary>
    /// What a fetched page is scanned for.
    /// </summary>
    public class ScanOptions
    {
        public static readonly ScanOptions Current = new ScanOptions();
        /// <summary>
        /// Style attributes too.
        /// </summary>
        public static bool InlineStyle = true;
        public bool IsScan = true;
        public bool IsLink = true;
        public bool IsScript = true;
        public bool IsPicture = true;
        public bool IsFlash = true;
        public bool IsFile = true;
    }

    public static class Sdc
    {
        /// <summary>
        /// A date the clock must not be before.
        /// </summary>
        public static DateTime D;

        /// <summary>
        /// Download threads.
        /// </summary>
        public static int DownloadThreads()
        {
            return Environment.ProcessorCount * 2;
        }
    }

    public static class Limits
    {
        public static Func<int, int> Depth = d => d;
        public static Func<int, int> Pages = n => n;
    }
}
