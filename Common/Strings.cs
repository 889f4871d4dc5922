using System.Text.RegularExpressions;

namespace Tool.Common
{
    #region 消息

    public static class Fj
    {
        public const string On = "Reading the URL list";
        public const string Ib = "Nothing left to fetch";
        public const string Os = "Reading links ";
        public const string Tm = "Fetching ";
        public const string Nm = "Round written";
        public const string Pk = "Collecting links";
        public const string Xf = "Grouping links";
        public const string Li = "text/html";
        public const string Kl = "application/octet-stream";
    }

    public static class Tz
    {
        public const string Zt = "Loading the store";
    }

    public static class Tw
    {
        public const string Ps = "Checking files {0}~{1}/{2}";
        public const string Ql = "Reading links of stored pages {0}/{1}";
        public const string Go = "Fetching {0}/{1}";
    }

    public static class Ce
    {
        public const string Mh = "New rows";
    }

    public static class Sn
    {
        public const string Hw = "Writing rows, known: ";
    }

    public static class Sg
    {
        public const string Hw = "Page scan stopped";
    }

    #endregion

    #region 类型

    public static class Ku
    {
        public const string Uk = "html";
    }

    public static class Wa
    {
        public const string Rb = "text/css";
        public const string Ty = "octet-stream";
        public const string Pq = "download";
    }

    public static class Qk
    {
        public const string Jg = "text/html";
    }

    #endregion

    #region 正则

    public static class Zz
    {
        /// <summary>
        /// CSS comments.
        /// </summary>
        public const string Uj = @"/\*.*?\*/";
    }

    public static class Co
    {
        public const RegexOptions Sic = RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled;
    }

    #endregion
}
