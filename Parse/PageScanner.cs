using Tool.Common;
using Tool.Models;

namespace Tool.Parse {
    abstract class PageScanner {
        static bool? IsR { get; set; }

        /// <summary>
        /// Each enabled scanner adds its finds to the same UsedUrls. Any failed precondition
        /// returns an empty UsedUrls, never null.
        /// </summary>
        internal static UsedUrls GetPageUrl(CrawlObject model) {
            UsedUrls found = new UsedUrls();

            if (!ScanOptions.Current.IsScan) return found;

            // Only pages with FileCustomType 1 are scanned.
            if (model.FileCustomType != 1) return found;

            string html = Helper.ReadHtmlSheet(model);
            if (string.IsNullOrWhiteSpace(html)) return found;

            var doc = Helper.AsHtmlDocument(html);
            if (doc == null) return found;

            HtmlPage page = new HtmlPage {
                Doc = doc,
                Html = html,
                Guid = model.PageGuid,
                Url = model.ObjectUrl,
                ResUri = Helper.ToBothUri(model.ResUrl, model.ObjectUrl)
            };

            if (ScanOptions.Current.IsLink) {
                UrlFinder.GetLinkUrl(page, ref found);
            }

            if (ScanOptions.Current.IsScript) {
                UrlFinder.GetScriptUrl(page, ref found);
            }

            if (ScanOptions.Current.IsPicture) {
                UrlFinder.GetPictureUrl(page, ref found);
                // Srcset scanning needs both IsPicture and Gv.A19.
                if (Gv.A19)
                    UrlFinder.GetPictureUrlSrcset(page, ref found);
            }

            if (!IsR.HasValue) {
                IsR = true;
                if (IsR == false) { Logger.Log(Sg.Hw); return found; }
            }

            if (ScanOptions.Current.IsFlash) {
                UrlFinder.GetFlashUrl(page, ref found);
            }

            if (ScanOptions.Current.IsFile) {
                UrlFinder.GetFileUrl(page, ref found);
            }

            // CSS document and file query link scanning always runs, whatever the ScanOptions.Current
            // flags.
            UrlFinder.GetCssDocUrl(page, ref found, ScanOptions.InlineStyle);

            UrlFinder.GetFileQueryLink(page, ref found);

            return found;
        }
    }
}
