/*
 * Checks how PageScanner.GetPageUrl collects the URLs a stored page uses and how AsSheet parses
 * CSS text. StoredPage writes HTML to the place a CrawlObject row names as its temp file, under a
 * fresh store. GetPageUrl reads that file back and resolves each URL it finds against the page
 * address.
 */
using System;
using System.IO;
using System.Linq;
using Tool.Common;
using Tool.Models;
using Tool.Parse;
using Xunit;

namespace Tool.Tests
{
    public class ParseTests
    {
        private const string Page = "http://example.test/dir/page.html";

        /// <summary>
        /// Passing null html leaves the row pointing at a file that was never written; type
        /// defaults to 1, the page type.
        /// </summary>
        private static CrawlObject StoredPage(string html, int type = 1)
        {
            Site.NewStore();
            var row = new CrawlObject
            {
                PageGuid = Guid.NewGuid(),
                ObjectUrl = Page,
                ResUrl = Page,
                FileCustomType = type,
                TempFilePath = Helper.ToTempPath(FileKind.HTML)
            };
            row.TempFileName = row.PageGuid.ToString();
            if (html != null)
            {
                Directory.CreateDirectory(Settings.DataPath + row.TempFilePath);
                File.WriteAllText(Settings.DataPath + row.TempFilePath + row.TempFileName, html);
            }
            return row;
        }

        [Fact]
        public void GetPageUrlFindsEachUsedUrlOnce()
        {
            var row = StoredPage("<link rel='stylesheet' href='s.css'><script src='app.js'></script>"
                + "<style>/* a comment */ body{background:url(img/bg.png)}</style>"
                + "<img src='img/p.png' srcset='img/p2.png 2x, img/p3.png 3x'><img src='img/p.png'>"
                + "<embed src='m.swf'><object data='o.swf'></object>"
                + "<a href='f.zip'>f</a><a href='down.php?f=a.zip'>d</a><a href='other.html'>o</a>"
                + "<div style=\"background-image:url('img/div.png')\"></div>");
            // Expected order is tag attributes in document order, then the style block, then the
            // inline style, with down.php last; the repeated img/p.png appears once and the plain
            // page link other.html not at all.
            var expected = new[] { "s.css", "app.js", "img/p.png", "img/p2.png", "img/p3.png", "m.swf",
                "o.swf", "f.zip", "img/bg.png", "img/div.png", "down.php?f=a.zip" };

            Assert.Equal(expected.Select(p => "http://example.test/dir/" + p), PageScanner.GetPageUrl(row).Urls);
            // With Gv.A19 false, the srcset entries are no longer reported.
            Gv.A19 = false;
            Assert.DoesNotContain("http://example.test/dir/img/p2.png", PageScanner.GetPageUrl(row).Urls);
        }

        [Fact]
        public void GetPageUrlFindsNothingWithoutAPageToScan()
        {
            // A row of type 2, a missing file or a blank file all give no URLs.
            Assert.Empty(PageScanner.GetPageUrl(StoredPage("<img src='a.png'>", 2)).Urls);
            Assert.Empty(PageScanner.GetPageUrl(StoredPage(null)).Urls);
            Assert.Empty(PageScanner.GetPageUrl(StoredPage(" \n")).Urls);
            // IsScan is a static option, hence the restore in finally.
            ScanOptions.Current.IsScan = false;
            try
            {
                Assert.Empty(PageScanner.GetPageUrl(StoredPage("<img src='a.png'>")).Urls);
            }
            finally
            {
                ScanOptions.Current.IsScan = true;
            }
        }

        [Fact]
        public void AsSheetDropsCommentsAndGivesAnEmptySheetForBlank()
        {
            // The rule inside the second comment must not be parsed, so only the a and p selectors
            // remain.
            Assert.True("/* a */ a{color:red} /* b{margin:0} */ p{margin:0}".AsSheet(out var sheet));
            Assert.Equal(new[] { "a", "p" }, sheet.StyleRules.Select(p => p.SelectorText));
            Assert.True(" ".AsSheet(out var empty));
            Assert.Empty(empty.Children);
        }
    }
}
