using System;
using System.Collections.Generic;
using System.Threading;
using Tool.Models;

namespace Tool.Common
{
    public static class UrlKey
    {
        /// <summary>
        /// Dictionary key: the URL with %-escapes decoded.
        /// </summary>
        public static string Of(string url)
        {
            return Uri.UnescapeDataString(url);
        }
    }

    public static class HttpStatus
    {
        /// <summary>
        /// True for a failure: no answer, below 200, 400 up.
        /// </summary>
        public static bool IsFailed(int code)
        {
            return code < 200 || code >= 400;
        }
    }

    public static class Cancellation
    {
        public static bool IsCancel(CrawlState state)
        {
            return state.TokenSource.IsCancellationRequested;
        }

        public static CancellationToken GetToken(CrawlState state)
        {
            return state.TokenSource.Token;
        }
    }

    public static class Logger
    {
        public static void Log(string text)
        {
            Console.Error.WriteLine(text);
        }
    }

    public static class TempFiles
    {
        /// <summary>
        /// Names each row without a file after its PageGuid, under the page folder.
        /// </summary>
        public static List<CrawlObject> Assign(List<CrawlObject> rows)
        {
            foreach (var row in rows)
            {
                if (string.IsNullOrEmpty(row.TempFileName))
                {
                    row.TempFileName = row.PageGuid.ToString();
                    row.TempFilePath = Helper.ToTempPath(FileKind.HTML);
                }
            }
            return rows;
        }
    }
}
