/*
 * Extracts URLs from a parsed HtmlPage. GetHyperLinkUrl builds HyperLink rows for navigation. The
 * other Get methods collect used resources (stylesheets, scripts, images, embeds, files and CSS
 * url references) into a shared UsedUrls. Each value is entity-decoded, trimmed and resolved
 * against page.ResUri, and anything that does not become an absolute http(s) URL is dropped.
 * Hyperlinks keep or cut the query as asked and also carry a lower-case key form; used URLs keep
 * the query, drop the fragment and skip exact repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ExCSS;
using HtmlAgilityPack;
using Tool.Common;
using Tool.Models;

namespace Tool.Parse
{
    /// <summary>
    /// Finds what a page links to and uses.
    /// </summary>
    static class UrlFinder
    {
        /// <summary>
        /// Only the double-quoted form url("...") is captured, with group 1 holding the URL.
        /// GetCssDocUrl runs this over the text the parsed sheet writes back, not over the raw CSS.
        /// </summary>
        private static readonly Regex CssUrl = new Regex("url\\(\"([^\"]*)\"\\)");

        /// <summary>
        /// Links of a page: a[href], with area area[href], with frame iframe/frame[src] as IsIframe.
        /// Other hosts only with outer, query strings only with query.
        /// </summary>
        internal static List<HyperLink> GetHyperLinkUrl(bool outer, HtmlPage page, bool frame, bool area, bool query)
        {
            // Each value is paired with its IsIframe flag: false for a and area, true for iframe
            // and frame.
            var links = Values(page, "a", "href").Select(p => (p, false));
            if (area)
            {
                links = links.Concat(Values(page, "area", "href").Select(p => (p, false)));
            }
            if (frame)
            {
                links = links.Concat(Values(page, "iframe", "src").Concat(Values(page, "frame", "src"))
                    .Select(p => (p, true)));
            }

            var result = new List<HyperLink>();
            foreach (var (link, isIframe) in links)
            {
                var uri = Resolve(page, link);
                if (uri == null || (!outer && uri.Host != page.ResUri.Host))
                {
                    continue;
                }
                var real = uri.GetLeftPart(query ? UriPartial.Query : UriPartial.Path);
                result.Add(new HyperLink
                {
                    PageHyperLink = link,
                    PageHyperLinkToUrl = Helper.ToLowerUrl(real),
                    PageHyperLinkToUrlReal = real,
                    IsIframe = isIframe
                });
            }
            return result;
        }

        internal static void GetLinkUrl(HtmlPage page, ref UsedUrls found)
        {
            Add(page, found, Values(page, "link", "href"));
        }

        internal static void GetScriptUrl(HtmlPage page, ref UsedUrls found)
        {
            Add(page, found, Values(page, "script", "src"));
        }

        internal static void GetPictureUrl(HtmlPage page, ref UsedUrls found)
        {
            Add(page, found, Values(page, "img", "src"));
        }

        /// <summary>
        /// Each URL of img and source srcset.
        /// </summary>
        internal static void GetPictureUrlSrcset(HtmlPage page, ref UsedUrls found)
        {
            // Example: srcset "a.jpg 1x, b.jpg 2x" yields a.jpg and b.jpg. The value is split on
            // commas, each part trimmed, and everything from the first space on is cut.
            Add(page, found, Values(page, "img", "srcset").Concat(Values(page, "source", "srcset"))
                .SelectMany(p => p.Split(','))
                .Select(p => p.Trim().Split(' ')[0]));
        }

        internal static void GetFlashUrl(HtmlPage page, ref UsedUrls found)
        {
            Add(page, found, Values(page, "embed", "src").Concat(Values(page, "object", "data")));
        }

        /// <summary>
        /// a[href] with a file extension of Settings.FileExtensions.
        /// </summary>
        internal static void GetFileUrl(HtmlPage page, ref UsedUrls found)
        {
            // The extension comes from the resolved path, so /get/report.PDF?v=2 matches pdf. A
            // link that fails to resolve gives an empty extension and is skipped.
            Add(page, found, Values(page, "a", "href")
                .Where(p => Settings.FileExtensions
                    .Contains(Helper.GetUrlExtension(Resolve(page, p)?.AbsolutePath ?? ""))));
        }

        /// <summary>
        /// Each url(...) of the style blocks, with inline of the style attributes too.
        /// </summary>
        internal static void GetCssDocUrl(HtmlPage page, ref UsedUrls found, bool inline)
        {
            var sheets = page.Doc.DocumentNode.Descendants("style").Select(p => p.InnerText);
            if (inline)
            {
                // Each style attribute is wrapped as a dummy rule a{...} so it parses like a
                // stylesheet.
                sheets = sheets.Concat(page.Doc.DocumentNode.Descendants()
                    .Where(p => p.Attributes["style"] != null)
                    .Select(p => "a{" + p.GetAttributeValue("style", "") + "}"));
            }
            foreach (var css in sheets)
            {
                css.AsSheet(out var sheet);
                Add(page, found, CssUrl.Matches(sheet.ToCss()).Select(p => p.Groups[1].Value));
            }
        }

        /// <summary>
        /// a[href] whose query names a file of Settings.FileExtensions (down.php?f=a.zip).
        /// </summary>
        internal static void GetFileQueryLink(HtmlPage page, ref UsedUrls found)
        {
            // Each query pair is checked on the part after its first =, so ?f=a.zip gives zip. A
            // pair without = is checked whole, since IndexOf returns -1 and Substring then starts
            // at 0.
            Add(page, found, Values(page, "a", "href")
                .Where(p => (Resolve(page, p)?.Query ?? "").TrimStart('?').Split('&')
                    .Any(q => Settings.FileExtensions
                        .Contains(Helper.GetUrlExtension(q.Substring(q.IndexOf('=') + 1))))));
        }

        private static IEnumerable<string> Values(HtmlPage page, string tag, string attribute)
        {
            // Only elements that carry the attribute count. An empty value becomes "", which
            // resolves to the page's own address.
            return page.Doc.DocumentNode.Descendants(tag)
                .Where(p => p.Attributes[attribute] != null)
                .Select(p => HtmlEntity.DeEntitize(p.GetAttributeValue(attribute, "")).Trim());
        }

        /// <summary>
        /// Absolute http(s) URL on the page's address, else null.
        /// </summary>
        private static Uri Resolve(HtmlPage page, string link)
        {
            // The result is reparsed from AbsoluteUri so ToHttpUri's scheme check applies.
            // javascript: and mailto: links resolve here but come back as null.
            return Uri.TryCreate(page.ResUri, link, out var uri) ? uri.AbsoluteUri.ToHttpUri() : null;
        }

        private static void Add(HtmlPage page, UsedUrls found, IEnumerable<string> links)
        {
            foreach (var link in links)
            {
                // GetLeftPart(Query) keeps the query but drops the fragment, so a.png#x and a.png
                // are stored as the same URL.
                var url = Resolve(page, link)?.GetLeftPart(UriPartial.Query);
                // Contains is a linear, case-sensitive scan of the list, so only exact-text
                // repeats are skipped.
                if (url != null && !found.Urls.Contains(url))
                {
                    found.Urls.Add(url);
                }
            }
        }
    }
}
