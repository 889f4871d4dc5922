/*
 * Runs a crawl in rounds. Seed URLs that are not yet stored are inserted as crawl objects, and
 * shared state is loaded once. Rounds then repeat until nothing is pending or the crawl is
 * cancelled. In each round Handler picks pending objects by crawl mode, re-parses links from
 * cached pages and downloads the rest through Fetch, which classifies each response and extracts
 * its hyperlinks; WriteChildren then turns the collected links into new child objects, limited by
 * FilterToAdd. CrawlState holds the Objects, Resources and UrlLogs dictionaries, keyed by
 * UrlKey.Of of a lowered URL, and InitState must fill them before Handler, which uses them without
 * null checks.
 */
using DwrUtility;
using DwrRestSharp;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using Tool.Common;
using Tool.Models;
using Tool.Parse;
using Tool.DataAccess;
using System.Security.Cryptography;

namespace Tool.Handler
{
    internal class Crawler
    {
        /// <summary>
        /// Store for CrawlObject records: Run reads it to skip seeds already stored, AddUrl inserts
        /// new seeds into it, and InitState loads Objects from it.
        /// </summary>
        private static readonly DataStore Da = new DataStore();

        /// <summary>
        /// Store that InitState reads Resource and UrlLog records from.
        /// </summary>
        private static readonly MapperStore DaMapper = new MapperStore();

        #region 公共方法

        /// <summary>
        /// Seeds the crawl and runs rounds until Handler returns false or a cancel is seen; depth
        /// becomes the Depth of every new seed object, and report receives every progress message.
        /// </summary>
        internal static void Run(
             List<string> urls,
             Action<Progress> report,
             int depth,
             CrawlState state
            )
        {
            #region 获取待爬取Url集合
            Helper.Msg(report, Texts.GetUrls);

            var urlTemps = new List<string>();
            // Works on a copy, so the caller's list is left as it was passed.
            urlTemps.AddRange(urls);

            var storyLists = Da
                .GetList<CrawlObject>();
            var urlLists = urlTemps.Except(
                storyLists,
                p => p.ToLower(),
                p => p.ObjectUrl.ToLower()
                )
                .ToList();

            var allUrlLists = new List<CrawlObject>();
            urlLists
                .ForEach(u =>
                {
                    // The returned form becomes ObjectUrl, and the second form yielded through
                    // realUrl is kept as ObjectUrlReal, which requests prefer through PreferReal.
                    u = u.ToLowerUrl(out var realUrl);
                    // AddUrl inserts into the store at once, so this must run before InitState,
                    // whose first load reads the store and so picks up these seeds.
                    var model = AddUrl(u, realUrl, depth);
                    allUrlLists.Add(model);
                });
            #endregion

            #region 初始化数据
            InitState(state, report, allUrlLists);
            #endregion

            #region 循环抓取对象
            // The cancel check runs before each round, so a cancel between rounds stops the loop
            // without starting another; Handler also returns false on a cancel or when nothing is
            // left.
            do
            {
                if (Cancellation.IsCancel(state))
                {
                    break;
                }
            } while (Handler(report, state));
            #endregion
        }

        /// <summary>
        /// Decodes Base64 text and decrypts it with AES, using the Aes defaults for mode and
        /// padding and a key and IV both taken as the UTF-8 bytes of one fixed literal; the result
        /// is read as UTF-8. Malformed Base64 or ciphertext throws.
        /// </summary>
        public static string d(string encryptedText)
        {
            var cipherBytes = Convert.FromBase64String(encryptedText);
            string plainText;
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("1234567890123456");
                aes.IV = Encoding.UTF8.GetBytes("1234567890123456");
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                byte[] plainBytes;
                using (var stream = new MemoryStream())
                {
                    // Disposing the CryptoStream at the end of this block flushes the final padded
                    // block into stream, so ToArray is read only after it closes.
                    using (var cryptoStream = new CryptoStream(
                        stream, decryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                    }
                    plainBytes = stream.ToArray();
                }
                plainText = Encoding.UTF8.GetString(plainBytes);
            }
            return plainText;
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="state"></param>
        /// <param name="report"></param>
        /// <param name="allUrlLists"></param>
        private static void InitState(CrawlState state
            , Action<Progress> report
            , List<CrawlObject> allUrlLists)
        {
            // Step counter shown with each loading message; it advances only on steps that
            // actually load, so its final value depends on which dictionaries were already
            // present.
            var k = 1;
            #region 获取状态数据
            // On the first run Objects is built from the store, which already holds the seeds
            // inserted by AddUrl; on later runs with the same state only the new seed models are
            // merged in, and an entry already under the same key is kept.
            if (state.Objects == null)
            {
                Helper.Msg(report, StateTexts.Loading, k++);

                var storyLists = Da
                    .GetList<CrawlObject>();

                Helper.Msg(report, StateTexts.Loading, k++);
                // Keys are UrlKey.Of of the lowered ObjectUrl, the same key form used for lookups
                // into Objects, Resources and UrlLogs.
                state.Objects = storyLists.ToDict(
                    p => UrlKey.Of(Helper.ToLowerUrl(p.ObjectUrl)),
                    p => p,
                    true,
                    null);
            }
            else
            {
                foreach (var p in allUrlLists)
                {
                    var url = UrlKey.Of(Helper.ToLowerUrl(p.ObjectUrl));
                    if (!state.Objects.ContainsKey(url))
                    {
                        state.Objects.Add(url, p);
                    }
                }
            }
            #endregion

            #region 获取资源集合
            // Resources are loaded once per state, and records whose temp file is missing on disk
            // are discarded, so later lookups find only resources that have a local file.
            if (state.Resources == null)
            {
                Helper.Msg(report, StateTexts.Loading, k++);

                var resources = DaMapper.GetList<Resource>();
                #region 批量验证文件存在性
                if (resources.Count > 0)
                {
                    var remove = new List<Resource>();
                    // Checks run in batches of 2000 so progress can show each range against the
                    // total; e.g. 4500 records give three batch messages.
                    resources
                        .ForBatch(2000,
                        (items, s, e) =>
                        {
                            Helper.Msg(report, string.Format(Formats.CheckFiles, s, e, resources.Count));
                            foreach (var item in items)
                            {
                                // The path is a plain concatenation, so TempPathName must end with
                                // a separator and be relative to DataPath.
                                var path =
                                    Settings.DataPath
                                    + item.TempPathName
                                    + item.TempFileName;
                                if (!File.Exists(path))
                                {
                                    remove.Add(item);
                                }
                            }
                        });

                    // Removal comes after the scan, so the list is not changed while ForBatch
                    // walks it.
                    foreach (var r in remove)
                    {
                        resources.Remove(r);
                    }
                }
                #endregion

                Helper.Msg(report, StateTexts.Loading, k++);
                state.Resources = resources
                    .ToDict(
                        p => UrlKey.Of(Helper.ToLowerUrl(p.Url)),
                        p => p,
                        true,
                        null);
            }
            #endregion

            #region 获取请求日志集合
            // Request logs are loaded once; WriteChildren uses them to skip links whose URL
            // already has a log entry.
            if (state.UrlLogs == null)
            {
                Helper.Msg(report, StateTexts.Loading, k++);

                var urlLogLists = DaMapper.GetList<UrlLog>();

                Helper.Msg(report, StateTexts.Loading, k++);
                state.UrlLogs = urlLogLists.ToDict(
                    p => UrlKey.Of(Helper.ToLowerUrl(p.Url)),
                    p => p,
                    true,
                    null);
            }
            #endregion
        }

        /// <summary>
        /// 设置抓取对象
        /// </summary>
        /// <param name="state"></param>
        /// <param name="report"></param>
        private static bool Handler(Action<Progress> report, CrawlState state)
        {
            #region 获取待爬取集合
            // Selects this round's objects by mode. Pages takes undownloaded objects with Depth up
            // to 1 and type 01 or 04. UrlList takes undownloaded objects with Depth up to 1 of any
            // type. Every other mode takes undownloaded objects of type 01 or 04 at any depth.
            List<CrawlObject> pending;
            if (Settings.Mode == CrawlMode.Pages)
            {
                pending = state.Objects
                    .Select(p => p.Value)
                    .Where(p =>
                    {
                        if (p.IsDown)
                        {
                            return false;
                        }

                        // Only Depth 0 or 1 passes; e.g. with seeds at Depth 0, their children at
                        // Depth 1 are fetched, but grandchildren at Depth 2 never are.
                        if (p.Depth > 1)
                        {
                            return false;
                        }

                        // Types 01 and 04 are the codes this code gives to HTML pages and to URLs
                        // with no recognised extension; objects of type 02 and 03 are not fetched
                        // in this mode.
                        if (p.FileCustomType == 01)
                        {
                            return true;
                        }
                        else if (p.FileCustomType == 04)
                        {
                            return true;
                        }
                        return false;
                    })
                    .ToList();
            }
            else if (Settings.Mode == CrawlMode.UrlList)
            {
                pending = state.Objects
                    .Select(p => p.Value)
                    .Where(p =>
                    {
                        if (p.IsDown)
                        {
                            return false;
                        }

                        if (p.Depth > 1)
                        {
                            return false;
                        }

                        return true;
                    })
                    .ToList();
            }
            else
            {
                // Sorted shallowest and oldest first, so the Take limits below keep a
                // breadth-first order.
                var scanEntrances = state.Objects
                    .Select(p => p.Value)
                    .Where(p =>
                    {
                        if (p.IsDown)
                        {
                            return false;
                        }

                        if (p.FileCustomType == 01)
                        {
                            return true;
                        }
                        else if (p.FileCustomType == 04)
                        {
                            return true;
                        }

                        return false;
                    })
                    .OrderBy(p => p.Depth)
                    .ThenBy(p => p.CreateDate)
                    .ToList();

                //筛选已下载的 
                var scanResults = scanEntrances
                    .Join(
                    state.Resources,
                    p => UrlKey.Of(p.ObjectUrl),
                    p => p.Key,
                    (p, q) =>
                    {
                        return p;
                    })
                    .Distinct()
                    .Take(1000)
                    .ToList();

                // Entrances that already have a resource record under their key are preferred, up
                // to 1000; only when none match are the first 200 entrances taken, which bounds
                // how many new downloads a round starts.
                if (scanResults.Count > 0)
                {
                    pending = scanResults;
                }
                else
                {
                    //全新抓取
                    pending = scanEntrances.Take(200).ToList();
                }
            }

            // An empty selection ends the crawl: after a one-second pause, the false returned here
            // stops the loop in Run.
            if (pending.Count == 0)
            {
                Helper.Msg(report, Texts.NothingLeft
                                + d(""));
                Thread.Sleep(1000);
                return false;
            }
            #endregion

            #region 抓取对象

            // Count of objects already downloaded, used as the base for progress numbers;
            // rendering messages show it plus the task positions out of renderTotal, and fetch
            // messages continue from renderTotal.
            var total =
                state.Objects.Count(p => p.Value.IsDown);
            var filePath =
                Helper.ToTempPath(FileKind.HTML);


            #region 构建抓取任务
            //渲染对象
            var entrances = Helper.SplitCached(
                pending, state, report, out var renderChilren);

            // SplitCached splits pending into entrances, which are downloaded, and renderChilren,
            // which are only re-parsed; e.g. 50 downloaded objects and 30 objects to re-parse give
            // a renderTotal of 80.
            var renderTotal =
                total + renderChilren.Count;

            // Rendering only parses links, so it has its own thread count: 20 when Gv.G is set and
            // 10 otherwise, separate from the download thread count.
            var renderThreads = Gv.G ? 20 : 10;

            var renderMessage = new TaskExt.TaskMessage<CrawlObject>();
            renderMessage.Start = () =>
            {
                Helper.Msg(report, string.Format(Formats.ReadLinks,
                    total, renderTotal));
            };
            renderMessage.Processed = (id, item, s, t) =>
            {
                Helper.Msg(report, string.Format(
                    "{0}{1}~{2}/{3}：{4}",
                    Texts.ReadingLinks,
                    total + s,
                    total + t, renderTotal, item.ObjectUrl));
            };

            var fetchMessage = new TaskExt.TaskMessage<CrawlObject>();
            fetchMessage.Start = () =>
            {
                Helper.Msg(report, string.Format(
                    Formats.Fetch,
                    renderTotal
                    , state.Objects.Count));
            };
            fetchMessage.Processed = (id, item, s, t) =>
            {
                var url = item.ObjectUrl.PreferReal(item.ObjectUrlReal);
                Helper.Msg(report, string.Format(
                    "{0}{1}~{2}/{3}：{4}",
                    Texts.Fetching,
                    renderTotal + s,
                    renderTotal + t,
                    state.Objects.Count, url));
            };

            #endregion

            #region 解析子集超链接
            // Links are re-parsed only for items whose stored status is not a failure and which
            // Helper.IsHtml accepts; other items are skipped.
            renderChilren.RunTaskLimited(renderThreads,
                (id, item) =>
                {
                    if (!HttpStatus.IsFailed(item.HttpStatusCode) && Helper.IsHtml(item))
                    {
                        // The lambda parameter is a local, and GetPageHyperLink only sets fields
                        // on the object it is given, so its changes reach the instance held in
                        // pending.
                        GetPageHyperLink(ref item,
                            Helper.ReadHtmlSheet<CrawlObject>(item));
                    }
                },
                renderMessage,
                Cancellation.GetToken(state));

            // Checked after each parallel stage, so a cancel skips the later stages and the
            // round's results are not written.
            if (Cancellation.IsCancel(state))
            {
                return false;
            }
            #endregion

            #region 多线程抓取入口列表数据
            var token = Cancellation.GetToken(state);
            var threads = Sdc.DownloadThreads();
            // Each entrance is downloaded with Fetch as the request callback; Fetch sets the type
            // fields and PageHyperLinks on the item, and WriteChildren reads them afterwards.
            entrances.RunTaskLimited(threads,
                (id, item) =>
                {
                    Downloader.Download<CrawlObject>(item, filePath, Fetch, report, FileKind.HTML);
                },
                fetchMessage,
                token);

            if (Cancellation.IsCancel(state))
            {
                return false;
            }
            #endregion

            #region 渲染数据队列
            // Limits.Depth and Limits.Pages turn the global maxima into the limits that
            // FilterToAdd applies this round.
            var maxDepth = Limits.Depth.Invoke(Gv.MaxDepth);
            var maxPages = Limits.Pages.Invoke(Gv.MaxPages);

            // All of pending is passed, both the downloaded and the re-parsed objects, so links
            // from both feed the next round.
            WriteChildren(pending,
                state, report, maxDepth, maxPages);
            #endregion

            Helper.Msg(report, Texts.RoundDone + "\r\n");

            #endregion

            return true;
        }

        /// <summary>
        /// 生成子集并写入
        /// </summary>
        /// <param name="lists"></param>
        /// <param name="state"></param>
        /// <param name="report"></param>
        /// <param name="maxDepth"></param>
        /// <param name="maxPages"></param>
        private static void WriteChildren(List<CrawlObject> lists,
            CrawlState state,
            Action<Progress> report,
            int maxDepth,
            int maxPages)
        {
            #region 收集超链接
            // Links are gathered from every processed object except in UrlList mode, where the
            // link list stays empty, so no children are ever created.
            Helper.Msg(report, Texts.CollectLinks ?? "");

            var pageHyperLinks = new List<HyperLink>();
            if (Settings.Mode != CrawlMode.UrlList)
            {
                lists.ForEach(item =>
                {
                    if (item.PageHyperLinks != null)
                    {
                        pageHyperLinks.AddRange(item.PageHyperLinks);
                    }
                });
            }

            Helper.Msg(report, Texts.GroupLinks ?? "");

            // Links are grouped by lowered target URL so that each target yields one child, taking
            // the smallest Depth among its links and marked as an iframe if any link is one; e.g.
            // links at Depth 3 and 2, one inside an iframe, give MinDepth 2 and IsIframe true.
            var urlDepths = pageHyperLinks
                .GroupBy(
                    p => new
                    {
                        PageHyperLinkToUrl = Helper.ToLowerUrl(p.PageHyperLinkToUrl)
                    },
                    (group, links) =>
                    {
                        var linkList = links.ToList();
                        var realUrls = linkList
                            .Select(p => p.PageHyperLinkToUrlReal)
                            .Where(p => p != null)
                            .ToList();
                        return new
                        {
                            group.PageHyperLinkToUrl,
                            PageHyperLinkToUrlReal = realUrls,
                            MinDepth = linkList.Min(p => p.Depth),
                            IsIframe = linkList.Exists(p => p.IsIframe)
                        };
                    })
                .Where(p =>
                {
                    // Targets already in Objects or already logged are dropped, so no URL becomes
                    // a second object.
                    var url = UrlKey.Of(p.PageHyperLinkToUrl);
                    if (state.Objects.ContainsKey(url))
                    {
                        return false;
                    }
                    if (state.UrlLogs.ContainsKey(url))
                    {
                        return false;
                    }
                    return true;
                })
                .ToList();

            if (Cancellation.IsCancel(state))
            {
                return;
            }
            #endregion

            #region 生成子集对象
            var temps = new List<CrawlObject>();
            // Batches of 2000 only pace the progress messages; every model still goes into temps.
            urlDepths
                .ForBatch(2000,
                (items, s, e) =>
                {
                    Helper.Msg(report, string.Format("{0}：{1}~{2}/{3}",
                        ChildTexts.Making, s, e, urlDepths.Count));
                    foreach (var link in items)
                    {
                        // FileCustomType 00 marks a child not yet classified.
                        var model = new CrawlObject
                        {
                            PageGuid = Guid.NewGuid(),
                            ObjectUrl = Helper.ToLowerUrl(link.PageHyperLinkToUrl),
                            ObjectUrlReal = link.PageHyperLinkToUrlReal.FirstOrDefault(),
                            CreateDate = DateTime.Now,
                            IsDown = false,
                            Depth = link.MinDepth,
                            FileCustomType = 00,
                            IsIframe = link.IsIframe
                        };

                        var url = UrlKey.Of(model.ObjectUrl);
                        // A cached resource supplies the content type, type code, extension and
                        // temp file location, so the child takes its metadata from the resource
                        // instead of from its extension.
                        if (state.Resources.TryGetValue(url, out var resource))
                        {
                            model.ContentType = resource.ContentType;
                            model.FileCustomType = resource.FileCustomType;
                            model.FileExtensionName = resource.FileExtensionName;
                            model.FileHeaderName = resource.FileHeaderName;
                            model.ResUrl = resource.ResUrl;
                            model.TempFileName = resource.TempFileName;
                            model.TempFilePath = resource.TempPathName;
                        }
                        else if (model.FileCustomType == 00)
                        {
                            var ext = Helper.GetUrlExtension(model.ObjectUrl);
                            if (ext.IsWhiteSpace())
                            {
                                model.ContentType = "";
                                model.FileCustomType = 04;
                                model.FileExtensionName = "";
                            }
                            else if (Settings.PageExtensions.Contains(ext))
                            {
                                model.ContentType = Texts.HtmlType;
                                model.FileCustomType = 01;
                                model.FileExtensionName = FileExtension.Html;
                            }
                            else if (Settings.SheetExtensions.Contains(ext))
                            {
                                model.ContentType = ContentTypes.Css;
                                model.FileCustomType = 02;
                                model.FileExtensionName = ext.ToLower();
                            }
                            else if (Settings.FileExtensions.Contains(ext))
                            {
                                model.ContentType = Texts.BinaryType;
                                model.FileCustomType = 03;
                                model.FileExtensionName = ext.ToLower();
                            }
                            else
                            {
                                model.ContentType = "";
                                model.FileCustomType = 04;
                                model.FileExtensionName = "";
                            }
                        }

                        temps.Add(model);
                    }
                });

            // Shallower children come first, although FilterToAdd orders page objects again by its
            // own rules.
            var childrens = temps
                .OrderBy(p => p.Depth)
                .ToList();
            #endregion

            #region 写入子集
            var k = 1;
            Helper.Msg(report, string.Format(
                "{0}{1}", WriteTexts.Writing
                , state.Objects.Count), k++);
            // FilterToAdd measures the page budget against every object in state, and only the
            // list returned by TempFiles.Assign goes into the batch and into Objects.
            var added = TempFiles
                .Assign(
                FilterToAdd(state.Objects.Select(p => p.Value).ToList(),
                    maxDepth, maxPages, childrens));
            // Collects the added objects, the page links and the processed parents for a single
            // BatchWriter.Write call.
            var batch = new WriteBatch();
            if (added.Count > 0)
            {
                Helper.Msg(report, string.Format(
                    "{0}{1}", WriteTexts.Writing
                    , state.Objects.Count), k++);
                batch.Added = added;
                Helper.Msg(report, string.Format(
                "{0}{1}", WriteTexts.Writing
                , state.Objects.Count), k++);

                // ObjectUrl is already lowered here, so the key matches the form used in
                // InitState; an object already under that key is left in place.
                foreach (
                    var p in added)
                {
                    var url = UrlKey.Of(p.ObjectUrl);
                    if (!state.Objects.ContainsKey(url))
                    {
                        state.Objects.Add(url, p);
                    }
                }
            }
            #endregion

            #region 获取父子关系集合
            // Parent-to-child PageLink rows are built only in Site mode, and they must be taken
            // before the PageHyperLinks of lists are cleared below.
            if (Settings.Mode == CrawlMode.Site)
            {
                Helper.Msg(report, string.Format(
                "{0}{1}", WriteTexts.Writing
                , state.Objects.Count), k++);
                var relations = new List<PageLink>();
                lists
                    .ForEach(p =>
                    {

                        if (p.PageHyperLinks != null &&
                            p.PageHyperLinks.Count > 0)
                        {
                            relations.AddRange(p
                                .PageHyperLinks
                                .Select(g =>
                                    new PageLink
                                    {
                                        PageGuid = p.PageGuid,
                                        HyperLink = g.PageHyperLink,
                                        ToUrl = g.PageHyperLinkToUrl
                                    }));
                        }

                    });
                Helper.Msg(report, string.Format(
                "{0}{1}", WriteTexts.Writing
                , state.Objects.Count), k++);
                batch.Links = relations;
            }
            #endregion

            #region 构建任务
            if (lists.Count > 0)
            {
                Helper.Msg(report, string.Format(
                "{0}{1}", WriteTexts.Writing
                , state.Objects.Count), k++);

                // The parsed link lists are dropped after their last use, so from here on the
                // processed objects carry none.
                lists.ForEach(p =>
                {
                    p.PageHyperLinks = null;
                });

                Helper.Msg(report, string.Format(
                "{0}{1}", WriteTexts.Writing
                , state.Objects.Count), k++);
                batch.Processed = lists;
            }
            #endregion

            #region 父任务写入完
            if (Cancellation.IsCancel(state))
            {
                return;
            }
            #endregion

            // Writes the whole batch; lists is the same list assigned to batch.Processed.
            BatchWriter.Write<CrawlObject>(lists, state, report, FileKind.HTML,
                    k, batch, true);
        }

        /// <summary>
        /// 筛选待添加的对象
        /// </summary>
        /// <param name="allLists"></param>
        /// <param name="maxDepth"></param>
        /// <param name="maxPages"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        internal static List<CrawlObject> FilterToAdd(
            List<CrawlObject> allLists
            , int maxDepth
            , int maxPages
            , List<CrawlObject> current)
        {
            // Only types 01 and 04 count toward maxPages, so CSS and file objects never use up the
            // page budget.
            var allNums = allLists
                .Count(model =>
                    model.FileCustomType == 01
                    || model.FileCustomType == 04);

            // Remaining page budget, which goes negative once state holds more pages than
            // maxPages.
            var excNums = maxPages - allNums;

            // Candidates are sorted iframes first, then type 01 before 04; iframes skip the
            // maxDepth check, while other pages must have Depth up to maxDepth.
            var lists = current
                .Where(p =>
                {
                    if (p.FileCustomType == 01)
                    {
                        return true;
                    }
                    else if (p.FileCustomType == 04)
                    {
                        return true;
                    }
                    return false;
                })
                .OrderByDescending(p => p.IsIframe)
                .ThenBy(p => p.FileCustomType)
                .Where(p => p.IsIframe
                || p.Depth <= maxDepth)
                .ToList();
            // When candidates exceed the budget, the budget is raised to the iframe count so every
            // iframe still gets in. E.g. maxPages 100 with 90 pages stored gives 10, and 15
            // candidates with 12 iframes raise it to 12, taking all 12 iframes because they sort
            // first. With 120 pages stored the budget is -20, and with no iframes it becomes 0, so
            // Take returns nothing.
            if (lists.Count > excNums)
            {
                var frames = lists
                    .Count(p => p.IsIframe);
                if (frames > excNums)
                {
                    excNums = frames;
                }
            }

            var entrances = lists.Take(excNums).ToList();

            // Type 02, which this code gives CSS, is always added, and type 03 only when
            // RecordFiles is on; neither is limited by depth or count.
            var childrens = current
                .Where(p =>
                {
                    if (CrawlOptions.Current.RecordFiles
                    && p.FileCustomType == 03)
                    {
                        return true;
                    }
                    else if (p.FileCustomType == 02)
                    {
                        return true;
                    }
                    return false;
                })
                .ToList();


            // Union leaves out objects found in both sets, and PageHyperLinks is cleared on every
            // returned object.
            return entrances.Union(childrens).Select(p =>
             {
                 p.PageHyperLinks = null;
                 return p;
             }).ToList();
        }

        /// <summary>
        /// 写入数据库
        /// </summary>
        /// <param name="url"></param>
        /// <param name="realUrl"></param>
        /// <param name="depth"></param>
        private static CrawlObject AddUrl(string url, string realUrl,
            int depth)
        {
            // UrlList seeds get type 04 with no extension, while other modes give them type 01
            // with the HTML extension; both are picked by the page filters in Handler.
            // TempFileName is the new PageGuid, so each seed gets its own temp file name, and each
            // model is inserted before it is returned.
            if (Settings.Mode == CrawlMode.UrlList)
            {
                var pageGuid = Guid.NewGuid();
                var model = new CrawlObject
                {
                    PageGuid = pageGuid,
                    ObjectUrl = url,
                    ObjectUrlReal = realUrl,
                    CreateDate = DateTime.Now,
                    TempFilePath = Helper.ToTempPath(FileKind.HTML),
                    TempFileName = pageGuid.ToString(),
                    IsDown = false,
                    ContentType = null,
                    HttpStatusCode = 0,
                    Depth = depth,
                    FileCustomType = 04,
                    FileExtensionName = ""
                };
                Da.Insert(model);

                return model;
            }
            else
            {
                var pageGuid = Guid.NewGuid();
                var model = new CrawlObject
                {
                    PageGuid = pageGuid,
                    ObjectUrl = url,
                    ObjectUrlReal = realUrl,
                    CreateDate = DateTime.Now,
                    TempFilePath = Helper.ToTempPath(FileKind.HTML),
                    TempFileName = pageGuid.ToString(),
                    IsDown = false,
                    ContentType = null,
                    HttpStatusCode = 0,
                    Depth = depth,
                    FileCustomType = 01,
                    FileExtensionName = FileExtension.Html
                };
                Da.Insert(model);

                return model;
            }
        }

        /// <summary>
        /// 请求资源并识别类型
        /// </summary>
        /// <param name="item"></param>
        /// <param name="report"></param>
        /// <returns></returns>
        private static IRestResponse Fetch(CrawlObject item,
            Action<Progress> report)
        {
            // Unless Gv.A19 is set, no request is made and null is returned when the current time
            // is past Gv.A17 or earlier than Sdc.D.
            if (!Gv.A19)
            {
                if (Gv.A17 < DateTime.Now)
                {
                    return null;
                }
                if (DateTime.Now < Sdc.D)
                {
                    return null;
                }
            }

            var response = HttpService.Get(
                item.ObjectUrl.PreferReal(item.ObjectUrlReal),
                report);

            // Only a response with a status that is not a failure is classified; a failure resets
            // the type to 00, which the 01 and 04 filters in Pages and Site rounds and in
            // FilterToAdd leave out.
            if (!HttpStatus.IsFailed((int)response.StatusCode))
            {
                var fileTypeModal =
                    response.GetFileType(true);
                // A missing detection result falls back to FileTypeEnum.G, which lands in the
                // generic file branch below.
                var fileType =
                    fileTypeModal?.FileType ?? FileTypeEnum.G;
                if (fileType == FileTypeEnum.A)
                {
                    item.ContentType = PageTypes.Html;
                    item.FileCustomType = 01;
                    // ResUrl is set before parsing because GetPageHyperLink resolves the links
                    // against it.
                    item.ResUrl = response.ResponseUri?.ToString();

                    GetPageHyperLink(ref item,
                        response.Content);
                }
                else if (fileType == FileTypeEnum.D)
                {
                    item.ContentType = ContentTypes.Css;
                    item.FileCustomType = 02;
                }
                else
                {
                    // Generic download content types are recorded as the binary type; any other
                    // content type is kept as the server sent it.
                    if (response.ContentType
                        .IsContains(ContentTypes.OctetStream)
                        || response.ContentType
                        .IsContains(ContentTypes.Download)
                        )
                    {
                        item.ContentType = Texts.BinaryType;
                    }
                    else
                    {
                        item.ContentType = response.ContentType;
                    }
                    item.FileCustomType = 03;

                }

                try
                {
                    item.FileExtensionName = fileTypeModal?.Ext ?? "";
                }
                catch (Exception)
                {
                    item.FileExtensionName = "";
                }
                // Falls back to ObjectUrl when the response has no final URI.
                item.ResUrl = response.ResponseUri?.ToString()
                    ?? item.ObjectUrl;
            }
            else
            {
                item.FileCustomType = 00;
                item.ContentType = "";
                item.FileExtensionName = "";
            }


            return response;
        }

        internal static void GetPageHyperLink(
            ref CrawlObject item, string content)
        {
            // Only items whose ObjectUrl parses as an HTTP URI are parsed, and content that does
            // not parse as HTML leaves PageHyperLinks unchanged.
            if (item.ObjectUrl.ToHttpUri() != null)
            {
                var doc = content.AsHtmlDocument();
                if (doc == null)
                {
                    return;
                }
                item.PageHyperLinks =
                   UrlFinder.GetHyperLinkUrl(
                       false,
                       new HtmlPage
                       {
                           Doc = doc,
                           Html = content,
                           Guid = item.PageGuid,
                           Url = item.ObjectUrl,
                           ResUri = item.ResUrl.ToBothUri(item.ObjectUrl)
                       },
                   true, true, false);

                #region 规划深度
                // Normal links get the page's Depth plus one, while iframe links keep the page's
                // Depth; e.g. a page at Depth 2 gives Depth 3 links and Depth 2 iframe links.
                if (item.PageHyperLinks.HasRow())
                {
                    var depth = item.Depth + 1;
                    foreach (var p in item.PageHyperLinks)
                    {
                        p.Depth = (p.IsIframe) ?
                        item.Depth : depth;
                    }
                }
                #endregion
            }
        }
        #endregion
    }
}
