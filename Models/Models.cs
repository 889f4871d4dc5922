using System;
using System.Collections.Generic;
using System.Threading;
using HtmlAgilityPack;

namespace Tool.Models
{
    /// <summary>
    /// One crawl row.
    /// </summary>
    public class CrawlObject
    {
        public Guid PageGuid { get; set; }
        public string ObjectUrl { get; set; }
        public string ObjectUrlReal { get; set; }
        public string ResUrl { get; set; }
        public DateTime CreateDate { get; set; }
        public string TempFilePath { get; set; }
        public string TempFileName { get; set; }
        public bool IsDown { get; set; }
        public string ContentType { get; set; }
        public int HttpStatusCode { get; set; }
        public int Depth { get; set; }
        /// <summary>
        /// 0 none or failed, 1 page, 2 stylesheet, 3 other file, 4 not typed yet.
        /// </summary>
        public int FileCustomType { get; set; }
        public string FileExtensionName { get; set; }
        public string FileHeaderName { get; set; }
        public bool IsIframe { get; set; }
        public List<HyperLink> PageHyperLinks { get; set; }
    }

    /// <summary>
    /// A link on a page.
    /// </summary>
    public class HyperLink
    {
        public string PageHyperLink { get; set; }
        public string PageHyperLinkToUrl { get; set; }
        public string PageHyperLinkToUrlReal { get; set; }
        public int Depth { get; set; }
        public bool IsIframe { get; set; }
    }

    /// <summary>
    /// Page-to-link relation.
    /// </summary>
    public class PageLink
    {
        public Guid PageGuid { get; set; }
        public string HyperLink { get; set; }
        public string ToUrl { get; set; }
    }

    /// <summary>
    /// A fetched file on disk.
    /// </summary>
    public class Resource
    {
        public string Url { get; set; }
        public string TempPathName { get; set; }
        public string TempFileName { get; set; }
        public string ContentType { get; set; }
        public int FileCustomType { get; set; }
        public string FileExtensionName { get; set; }
        public string FileHeaderName { get; set; }
        public string ResUrl { get; set; }
    }

    /// <summary>
    /// A failed request.
    /// </summary>
    public class UrlLog
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// A page for the scanners.
    /// </summary>
    public class HtmlPage
    {
        public HtmlDocument Doc { get; set; }
        public string Html { get; set; }
        public Guid Guid { get; set; }
        public string Url { get; set; }
        public Uri ResUri { get; set; }
    }

    /// <summary>
    /// What a page uses: absolute URLs, no repeats.
    /// </summary>
    public class UsedUrls
    {
        public List<string> Urls { get; set; } = new List<string>();
    }

    /// <summary>
    /// One progress report.
    /// </summary>
    public class Progress
    {
        public string Message { get; set; }
        public int Step { get; set; }
    }

    /// <summary>
    /// One write batch: new rows, rows processed, relations.
    /// </summary>
    public class WriteBatch
    {
        public List<CrawlObject> Added { get; set; }
        public List<CrawlObject> Processed { get; set; }
        public List<PageLink> Links { get; set; }
    }

    /// <summary>
    /// A crawl in memory.
    /// </summary>
    public class CrawlState
    {
        public Dictionary<string, CrawlObject> Objects { get; set; }
        public Dictionary<string, Resource> Resources { get; set; }
        public Dictionary<string, UrlLog> UrlLogs { get; set; }
        public CancellationTokenSource TokenSource { get; } = new CancellationTokenSource();
    }
}
