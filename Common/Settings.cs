using System;
using System.IO;

namespace Tool.Common
{
    /// <summary>
    /// Crawl mode: given pages, URL list, whole site.
    /// </summary>
    public enum Dte
    {
        G2 = 2,
        G4 = 4,
        G6 = 6
    }

    public enum Tem
    {
        HTML
    }

    public static class E
    {
        /// <summary>
        /// Store folder, ending in a separator.
        /// </summary>
        public static string D5 = Path.Combine(Directory.GetCurrentDirectory(), "Data") + Path.DirectorySeparatorChar;
        public static Dte G9 = Dte.G6;
        public static string[] F10 = { "html", "htm", "shtml", "php", "asp", "aspx", "jsp" };
        public static string[] F9 = { "css" };
        public static string[] G5 = { "zip", "rar", "7z", "gz", "pdf", "doc", "docx", "xls", "xlsx", "exe" };
    }

    public static class Gv
    {
        public static bool G;
        /// <summary>
        /// Max depth.
        /// </summary>
        public static int A13;
        /// <summary>
        /// Max pages.
        /// </summary>
        public static int A14;
        /// <summary>
        /// Trial end date.
        /// </summary>
        public static DateTime A17;
        /// <summary>
        /// Registered.
        /// </summary>
        public static bool A19;
    }

    public class Ind
    {
        public static readonly Ind C = new Ind();
        /// <summary>
        /// Record linked files (type 3).
        /// </summary>
        public bool J8 = true;
    }

    /// <summary>
    /// What a fetched page is scanned for.
    /// </summary>
    public class Ndf
    {
        public static readonly Ndf G = new Ndf();
        /// <summary>
        /// Style attributes too.
        /// </summary>
        public static bool B = true;
        public bool IsDf = true;
        public bool A2 = true;
        public bool A3 = true;
        public bool IsPi = true;
        public bool A5 = true;
        public bool A6 = true;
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
        public static int A()
        {
            return Environment.ProcessorCount * 2;
        }
    }

    public static class Z1
    {
        public static Func<int, int> Gd = d => d;
        public static Func<int, int> Gn = n => n;
    }
}
