/*
 * Command-line entry point. It parses the mode and the depth and page limits, crawls from the
 * remaining arguments as start URLs, then prints each downloaded row followed by the absolute URLs
 * its page uses.
 */
using System;
using System.Linq;
using Tool.Common;
using Tool.Models;
using Tool.Parse;

namespace Tool.Handler
{
    internal class Program
    {
        private const string Usage = "Usage: Tool <mode 2|4|6> <max depth> <max pages> <url>...";

        internal static void Main(string[] args)
        {
            // A missing or non-numeric value among the first three arguments prints usage and
            // exits. At least one URL is required, since args.Length must be four or more.
            if (args.Length < 4
                || !int.TryParse(args[0], out var mode)
                || !int.TryParse(args[1], out var depth)
                || !int.TryParse(args[2], out var pages))
            {
                Console.WriteLine(Usage);
                return;
            }

            Settings.Mode = (CrawlMode)mode;
            Gv.MaxDepth = depth;
            Gv.MaxPages = pages;
            var state = new CrawlState();
            Console.CancelKeyPress += (s, e) =>
            {
                // Setting e.Cancel keeps Ctrl+C from ending the process, so the crawl sees the
                // cancelled token and stops, and the listing below still runs.
                e.Cancel = true;
                state.TokenSource.Cancel();
            };

            Crawler.Run(args.Skip(3).ToList(), r => Console.WriteLine(r.Message), 1, state);

            // IsDown is set by Downloader even when the request failed, so failed rows are listed
            // too.
            foreach (var row in state.Objects.Values.Where(p => p.IsDown))
            {
                Console.WriteLine(row.ObjectUrl);
                foreach (var url in PageScanner.GetPageUrl(row).Urls)
                {
                    Console.WriteLine("    " + url);
                }
            }
        }
    }
}
