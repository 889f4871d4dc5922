/*
 * Persists one round's write batch to the JSON store. When map is set, it also records each passed
 * row in the mapper store: as a UrlLog when its HTTP status failed, otherwise as a Resource. New
 * rows and link relations are appended, and processed rows are replaced by PageGuid, through one
 * DataStore. Mapper records go through a separate MapperStore. Each mapper insert is mirrored into
 * CrawlState's dictionaries, so later rows and rounds, and Helper.SplitCached, see those URLs
 * without rereading the store.
 */
using System;
using System.Collections.Generic;
using DwrUtility;
using Tool.DataAccess;
using Tool.Models;

namespace Tool.Common
{
    public static class BatchWriter
    {
        private static readonly DataStore Da = new DataStore();

        private static readonly MapperStore DaMapper = new MapperStore();

        /// <summary>
        /// Writes the batch (insert Added and Links, update Processed); with map, files fetched go
        /// to the mapper as Resource and failed requests as UrlLog.
        /// </summary>
        public static void Write<T>(List<T> rows, CrawlState state, Action<Progress> report, FileKind kind,
            int k, WriteBatch batch, bool map) where T : CrawlObject
        {
            // k++ reports the current step and then advances it, so the mapping message further
            // down carries the next step number.
            Helper.Msg(report, WriteTexts.Writing + state.Objects.Count, k++);
            if (batch.Added.HasRow())
            {
                Da.Insert(batch.Added);
            }
            if (batch.Links.HasRow())
            {
                Da.Insert(batch.Links);
            }
            if (batch.Processed.HasRow())
            {
                Da.Update(batch.Processed);
            }
            // Without map the batch is still written, but no Resource or UrlLog is recorded for
            // these rows.
            if (!map)
            {
                return;
            }

            Helper.Msg(report, WriteTexts.Writing + state.Objects.Count, k);
            foreach (var row in rows)
            {
                var url = UrlKey.Of(Helper.ToLowerUrl(row.ObjectUrl));
                if (HttpStatus.IsFailed(row.HttpStatusCode))
                {
                    // These ContainsKey checks keep a URL from reaching the mapper store twice,
                    // whether the repeat comes within this batch or from an earlier round.
                    if (!state.UrlLogs.ContainsKey(url))
                    {
                        var log = new UrlLog { Url = row.ObjectUrl };
                        DaMapper.Insert(log);
                        state.UrlLogs.Add(url, log);
                    }
                }
                else if (!state.Resources.ContainsKey(url))
                {
                    var file = new Resource
                    {
                        Url = row.ObjectUrl,
                        TempPathName = row.TempFilePath,
                        TempFileName = row.TempFileName,
                        ContentType = row.ContentType,
                        FileCustomType = row.FileCustomType,
                        FileExtensionName = row.FileExtensionName,
                        FileHeaderName = row.FileHeaderName,
                        ResUrl = row.ResUrl
                    };
                    DaMapper.Insert(file);
                    state.Resources.Add(url, file);
                }
            }
        }
    }
}
