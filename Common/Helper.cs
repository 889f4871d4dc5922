/*
 * Shared crawler helpers: progress reporting, the lower-case key form of URLs, http(s) URI
 * parsing, reading a fetched page back from disk, and splitting rows into those already fetched
 * and those still to fetch. Paths are built by plain concatenation onto Settings.DataPath, so
 * folder values such as ToTempPath's "html/" carry their own trailing separator. SplitCached
 * depends on CrawlState.Resources being filled by BatchWriter. It copies the stored file details
 * back onto each matching row, so cached rows look like successful downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HtmlAgilityPack;
using Tool.Models;

namespace Tool.Common
{
    public static class Helper
    {
        public static void Msg(Action<Progress> report, string text, int k = 0)
        {
            // A null report makes progress silent; k becomes the Progress step.
            report?.Invoke(new Progress { Message = text, Step = k });
        }

        /// <summary>
        /// Key form: trimmed, lower case, no #fragment.
        /// </summary>
        public static string ToLowerUrl(string url)
        {
            var value = url.Trim().ToLower();
            var i = value.IndexOf('#');
            return i < 0 ? value : value.Substring(0, i);
        }

        public static string ToLowerUrl(this string url, out string real)
        {
            // real keeps the original case and fragment, only trimmed. PreferReal returns it
            // instead of the key whenever it is not blank.
            real = url.Trim();
            return ToLowerUrl(url);
        }

        public static string PreferReal(this string url, string real)
        {
            return string.IsNullOrWhiteSpace(real) ? url : real;
        }

        /// <summary>
        /// Absolute http(s) Uri, else null.
        /// </summary>
        public static Uri ToHttpUri(this string url)
        {
            // Relative links, mailto:, ftp: and unparsable text all yield null.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri;
            }
            return null;
        }

        public static Uri ToBothUri(this string resUrl, string objectUrl)
        {
            // The resource URL wins when it is an absolute http(s) address; otherwise the object
            // URL is tried, and null results when neither parses.
            return resUrl.ToHttpUri() ?? objectUrl.ToHttpUri();
        }

        public static HtmlDocument AsHtmlDocument(this string html)
        {
            // Blank input yields null rather than an empty document, so callers must check the
            // result.
            if (string.IsNullOrWhiteSpace(html))
            {
                return null;
            }
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            return doc;
        }

        public static string ToTempPath(FileKind kind)
        {
            return kind.ToString().ToLower() + "/";
        }

        public static string ReadHtmlSheet<T>(T row) where T : CrawlObject
        {
            var path = Settings.DataPath + row.TempFilePath + row.TempFileName;
            // A missing file reads as empty text rather than throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static bool IsHtml(CrawlObject row)
        {
            // In CrawlObject's FileCustomType codes, 1 means a page.
            return row.FileCustomType == 1;
        }

        /// <summary>
        /// Lower case, no dot, "" when none.
        /// </summary>
        public static string GetUrlExtension(string url)
        {
            var path = url.ToHttpUri()?.AbsolutePath ?? url;
            return Path.GetExtension(path).TrimStart('.').ToLower();
        }

        /// <summary>
        /// Rows already on disk (state.Resources) go to cached, as fetched; the rest are returned to be fetched.
        /// </summary>
        public static List<CrawlObject> SplitCached(List<CrawlObject> rows, CrawlState state,
            Action<Progress> report, out List<CrawlObject> cached)
        {
            cached = new List<CrawlObject>();
            var fetch = new List<CrawlObject>();
            foreach (var row in rows)
            {
                if (state.Resources.TryGetValue(UrlKey.Of(row.ObjectUrl), out var file))
                {
                    row.TempFilePath = file.TempPathName;
                    row.TempFileName = file.TempFileName;
                    row.ContentType = file.ContentType;
                    row.FileCustomType = file.FileCustomType;
                    row.FileExtensionName = file.FileExtensionName;
                    row.ResUrl = file.ResUrl;
                    row.IsDown = true;
                    // Cached rows are marked as status 200, so HttpStatus.IsFailed treats them as
                    // successes.
                    row.HttpStatusCode = 200;
                    cached.Add(row);
                }
                else
                {
                    fetch.Add(row);
                }
            }
            return fetch;
        }
    }
}
