/*
 * Runs the crawler end to end against a local Site and checks what lands in the stores. Each test
 * points Settings.DataPath at a fresh folder through Site.NewStore and builds a site from a map of
 * path to content type and body. It then runs Crawler.Run in a chosen CrawlMode and reads back
 * CrawlObject rows, PageLink rows and logs, comparing them with the Site's request count. The
 * helpers set static settings before each run, so the tests rely on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tool.Common;
using Tool.DataAccess;
using Tool.Handler;
using Tool.Models;
using Xunit;

namespace Tool.Tests
{
    public class CrawlTests
    {
        private const string Html = "text/html";

        /// <summary>
        /// The index page links to two pages, a stylesheet, a zip, a page on another host and a
        /// mail link, and embeds an iframe; a.html links one level deeper to c.html, and b.html
        /// links back to the index.
        /// </summary>
        private static Site NewSite()
        {
            return new Site(new Dictionary<string, (string, string)>
            {
                ["/index.html"] = (Html, "<a href='a.html'>a</a><a href='b.html#top'>b</a><a href='s.css'>s</a>"
                    + "<a href='f.zip'>f</a><a href='http://other.example/x.html'>x</a>"
                    + "<a href='mailto:me@example.com'>m</a><iframe src='frame.html'></iframe>"),
                ["/a.html"] = (Html, "<a href='c.html'>c</a>"),
                ["/b.html"] = (Html, "<a href='index.html'>home</a>"),
                ["/c.html"] = (Html, "c"),
                ["/frame.html"] = (Html, "frame"),
                ["/s.css"] = ("text/css", "body{color:red}"),
                ["/f.zip"] = ("application/zip", "PK")
            });
        }

        private static CrawlState Crawl(CrawlMode mode, params string[] urls)
        {
            Settings.Mode = mode;
            // With a depth limit of 2, links found on depth-2 pages are not followed, so c.html,
            // reached through a.html at depth 2, is never recorded in Site mode.
            Gv.MaxDepth = 2;
            Gv.MaxPages = 10;
            var state = new CrawlState();
            Crawler.Run(urls.ToList(), null, 1, state);
            return state;
        }

        private static Dictionary<string, CrawlObject> Rows(Site site)
        {
            // Keys are URLs relative to the site root, so two rows with the same URL would make
            // ToDictionary throw and fail the test.
            return new DataStore().GetList<CrawlObject>().ToDictionary(p => p.ObjectUrl.Replace(site.Root, ""));
        }

        [Fact]
        public void WholeSiteFetchesPagesToTheDepthAndStoresRowsRelationsAndFiles()
        {
            Site.NewStore();
            using var site = NewSite();
            Crawl(CrawlMode.Site, site.Root + "index.html");

            var rows = Rows(site);
            // Six rows: the fragment on b.html#top is dropped, while the other-host page, the mail
            // link and the depth-3 c.html give no row.
            Assert.Equal(new[] { "a.html", "b.html", "f.zip", "frame.html", "index.html", "s.css" },
                rows.Keys.OrderBy(p => p));
            Assert.All(new[] { "index.html", "a.html", "b.html", "frame.html" }, p =>
            {
                Assert.True(rows[p].IsDown);
                Assert.Equal(1, rows[p].FileCustomType);
                Assert.True(File.Exists(Settings.DataPath + rows[p].TempFilePath + rows[p].TempFileName));
            });
            // Types seen here are 1 for pages, 2 for the stylesheet and 3 for the zip; in Site
            // mode s.css is recorded but not downloaded.
            Assert.Equal(2, rows["s.css"].FileCustomType);
            Assert.Equal(3, rows["f.zip"].FileCustomType);
            Assert.False(rows["s.css"].IsDown);
            // Four requests, for index, a, b and frame; b's link back to the index does not fetch
            // it again.
            Assert.Equal(4, site.Hits);
            Assert.Contains(new DataStore().GetList<PageLink>(),
                p => p.PageGuid == rows["index.html"].PageGuid && p.ToUrl == site.Root + "f.zip");
            Assert.Equal(4, new MapperStore().GetList<Resource>().Count);
        }

        [Fact]
        public void PagesModeFetchesTheGivenPagesAndRecordsTheirLinks()
        {
            Site.NewStore();
            using var site = NewSite();
            Crawl(CrawlMode.Pages, site.Root + "index.html");

            var rows = Rows(site);
            // the given page and its iframe, which stays at the page's depth
            Assert.Equal(2, site.Hits);
            Assert.True(rows["index.html"].IsDown);
            Assert.True(rows["frame.html"].IsDown);
            Assert.False(rows["a.html"].IsDown);
            // a.html is recorded from the index's links at depth 2 but is not fetched in this
            // mode.
            Assert.Equal(2, rows["a.html"].Depth);
        }

        [Fact]
        public void UrlListModeFetchesEachGivenUrlAndRecordsNoLinks()
        {
            Site.NewStore();
            using var site = NewSite();
            Crawl(CrawlMode.UrlList, site.Root + "index.html", site.Root + "s.css");

            var rows = Rows(site);
            // Only the two given URLs become rows, since no links are recorded in this mode, and
            // here the stylesheet is downloaded too.
            Assert.Equal(2, rows.Count);
            Assert.Equal(2, site.Hits);
            Assert.Equal(1, rows["index.html"].FileCustomType);
            Assert.Equal(2, rows["s.css"].FileCustomType);
            Assert.True(rows["s.css"].IsDown);
        }

        [Fact]
        public void ASecondCrawlOnTheSameStoreFetchesNothing()
        {
            Site.NewStore();
            using var site = NewSite();
            Crawl(CrawlMode.Site, site.Root + "index.html");
            // Crawl builds a fresh CrawlState each time, so only the store kept under the same
            // DataPath can stop the second run from fetching again.
            var hits = site.Hits;
            Crawl(CrawlMode.Site, site.Root + "index.html");

            Assert.Equal(hits, site.Hits);
        }

        [Fact]
        public void AGivenUrlAddedToALoadedStateIsFoundByItsLinks()
        {
            Site.NewStore();
            using var site = new Site(new Dictionary<string, (string, string)>
            {
                // The link and the Site key both keep the percent escape, because the Site matches
                // requests on Uri.AbsolutePath, which stays escaped.
                ["/index.html"] = (Html, "<a href='my%20page.html'>p</a>"),
                ["/my%20page.html"] = (Html, "p"),
                ["/c.html"] = (Html, "c")
            });
            Settings.Mode = CrawlMode.Site;
            var state = new CrawlState();
            Crawler.Run(new List<string> { site.Root + "c.html" }, null, 1, state);
            // This run reuses the state the first run loaded; the link from index.html must match
            // the given my%20page.html so a single row holds it, and three hits mean c, index and
            // the page were each fetched once.
            Crawler.Run(new List<string> { site.Root + "index.html", site.Root + "my%20page.html" }, null, 1, state);

            Assert.Single(new DataStore().GetList<CrawlObject>(), p => p.ObjectUrl == site.Root + "my%20page.html");
            Assert.Equal(3, site.Hits);
        }

        [Fact]
        public void ACancelledCrawlFetchesNothing()
        {
            Site.NewStore();
            using var site = NewSite();
            Settings.Mode = CrawlMode.Site;
            var state = new CrawlState();
            // Cancelling before Run means not even the start URL is requested.
            state.TokenSource.Cancel();
            Crawler.Run(new List<string> { site.Root + "index.html" }, null, 1, state);

            Assert.Equal(0, site.Hits);
        }

        [Fact]
        public void FailedRequestsKeepTheirStatusAndAreLogged()
        {
            Site.NewStore();
            using var site = NewSite();
            // A port found free and then released, so nothing answers there and the request fails
            // without any HTTP status.
            var silent = "http://127.0.0.1:" + Site.FreePort() + "/";
            Crawl(CrawlMode.Site, site.Root + "missing.html", silent);

            var rows = new DataStore().GetList<CrawlObject>();
            Assert.Equal(2, rows.Count);
            // A 404 keeps its code and the failed connection keeps 0; neither row gets a file
            // type, and each gives one UrlLog entry.
            Assert.Equal(404, rows.Single(p => p.ObjectUrl == site.Root + "missing.html").HttpStatusCode);
            Assert.Equal(0, rows.Single(p => p.ObjectUrl == silent).HttpStatusCode);
            Assert.All(rows, p => Assert.Equal(0, p.FileCustomType));
            Assert.Equal(2, new MapperStore().GetList<UrlLog>().Count);
        }

        [Fact]
        public void AnUnregisteredCopyFetchesNothing()
        {
            Site.NewStore();
            // NewStore sets Gv.A19 to true; setting it false afterwards leaves the crawl making no
            // requests.
            Gv.A19 = false;
            using var site = NewSite();
            Crawl(CrawlMode.Site, site.Root + "index.html");

            Assert.Equal(0, site.Hits);
        }

        [Fact]
        public void FilterToAddKeepsTheDepthAndPageBudgetIframesAndFilesOnlyWhenRecorded()
        {
            CrawlObject Row(int type, int depth, bool iframe = false) =>
                new CrawlObject { FileCustomType = type, Depth = depth, IsIframe = iframe };
            var known = new List<CrawlObject> { Row(1, 1) };
            var page = Row(4, 2);
            var deep = Row(1, 3);
            var frame = Row(1, 3, true);
            var sheet = Row(2, 3);
            var file = Row(3, 3);
            var current = new List<CrawlObject> { page, deep, frame, sheet, file };

            // Per the expected lists, deep, a type 1 row at depth 3 that is not an iframe, is
            // never kept, while frame at the same depth is and comes first; lowering the last
            // argument from 3 to 2 drops page but keeps frame, sheet and file.
            Assert.Equal(new[] { frame, page, sheet, file }, Crawler.FilterToAdd(known, 2, 3, current));
            Assert.Equal(new[] { frame, sheet, file }, Crawler.FilterToAdd(known, 2, 2, current));
            // RecordFiles is static, so it is restored in finally to leave later tests unaffected;
            // with it off, the type 3 row is dropped.
            CrawlOptions.Current.RecordFiles = false;
            try
            {
                Assert.Equal(new[] { frame, page, sheet }, Crawler.FilterToAdd(known, 2, 3, current));
            }
            finally
            {
                CrawlOptions.Current.RecordFiles = true;
            }
        }
    }
}
