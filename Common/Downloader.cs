using System;
using System.IO;
using RestSharp;
using Tool.Models;

namespace Tool.Common
{
    public static class Downloader
    {
        /// <summary>
        /// Fetches the row through get; the row becomes down with the status, and a good body goes to disk.
        /// </summary>
        public static void Download<T>(T row, string path, Func<T, Action<Progress>, IRestResponse> get,
            Action<Progress> report, FileKind kind) where T : CrawlObject
        {
            var response = get(row, report);
            row.IsDown = true;
            row.HttpStatusCode = (int)(response?.StatusCode ?? 0);
            if (!HttpStatus.IsFailed(row.HttpStatusCode))
            {
                Directory.CreateDirectory(Settings.DataPath + path);
                File.WriteAllBytes(Settings.DataPath + path + row.TempFileName, response.RawBytes ?? new byte[0]);
            }
        }
    }
}
