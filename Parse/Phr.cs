using Tool.Common;
using Tool.Models;

namespace Tool.Parse {
    abstract class Phr {
        static bool? IsR { get; set; }

        /// <summary>
        /// Each enabled scanner adds its finds to the same UsedUrls. Any failed precondition
        /// returns an empty UsedUrls, never null.
        /// </summary>
        internal static UsedUrls GetPageUrl(CrawlObject model) {
            UsedUrls model_2 = new UsedUrls();

            if (!Ndf.G.IsDf) return model_2;

            // Only pages with FileCustomType 1 are scanned.
            if (model.FileCustomType != 1) return model_2;

            string html = Obe.ReadHtmlSheet(model);
            if (string.IsNullOrWhiteSpace(html)) return model_2;

            var doc = Obe.AsHtmlDocument(html);
            if (doc == null) return model_2;

            HtmlPage exmodel = new HtmlPage {
                Doc = doc,
                Html = html,
                Guid = model.PageGuid,
                Url = model.ObjectUrl,
                ResUri = Obe.ToBothUri(model.ResUrl, model.ObjectUrl)
            };

            if (Ndf.G.A2) {
                Fph.GetLinkUrl(exmodel, ref model_2);
            }

            if (Ndf.G.A3) {
                Fph.GetScriptUrl(exmodel, ref model_2);
            }

            if (Ndf.G.IsPi) {
                Fph.GetPictureUrl(exmodel, ref model_2);
                // Srcset scanning needs both IsPi and Gv.A19.
                if (Gv.A19)
                    Fph.GetPictureUrlSrcset(exmodel, ref model_2);
            }

            if (!IsR.HasValue) {
                IsR = true;
                if (IsR == false) { Loh.Log(Sg.Hw); return model_2; }
            }

            if (Ndf.G.A5) {
                Fph.GetFlashUrl(exmodel, ref model_2);
            }

            if (Ndf.G.A6) {
                Fph.GetFileUrl(exmodel, ref model_2);
            }

            // CSS document and file query link scanning always runs, whatever the Ndf.G flags.
            Fph.GetCssDocUrl(exmodel, ref model_2, Ndf.B);

            Fph.GetFileQueryLink(exmodel, ref model_2);

            return model_2;
        }
    }
}
