/*
 * Persists rows as JSON lists, one file per row type named after that type, under
 * Settings.DataPath. Every operation reads the whole file, changes the list in memory and writes
 * it back. All of this happens under one static lock shared by every instance, MapperStore
 * included, so writers within one process do not overwrite each other's changes. A missing file
 * reads as an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    /// <summary>
    /// Rows stored as one JSON file per row type in Settings.DataPath.
    /// </summary>
    public class DataStore
    {
        private static readonly object Lock = new object();

        public List<T> GetList<T>()
        {
            lock (Lock)
            {
                return Read<T>();
            }
        }

        public void Insert<T>(T row)
        {
            Insert(new List<T> { row });
        }

        public void Insert<T>(List<T> rows)
        {
            lock (Lock)
            {
                // Insert appends without checking for duplicates; BatchWriter's dictionary checks
                // are what keep repeated URLs out.
                var all = Read<T>();
                all.AddRange(rows);
                Write(all);
            }
        }

        /// <summary>
        /// Replaces the stored rows of the same PageGuid.
        /// </summary>
        public void Update(List<CrawlObject> rows)
        {
            lock (Lock)
            {
                var all = Read<CrawlObject>();
                foreach (var row in rows)
                {
                    // Rows whose PageGuid is not stored are ignored, not added. When stored
                    // PageGuids repeat, only the first match is replaced.
                    var i = all.FindIndex(p => p.PageGuid == row.PageGuid);
                    if (i >= 0)
                    {
                        all[i] = row;
                    }
                }
                Write(all);
            }
        }

        private static string FileOf<T>()
        {
            // Example: a Resource list goes to <DataPath>Resource.json. MapperStore inherits this
            // method, so its files land in the same folder as DataStore's.
            return Settings.DataPath + typeof(T).Name + ".json";
        }

        private static List<T> Read<T>()
        {
            var path = FileOf<T>();
            return File.Exists(path)
                ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path))
                : new List<T>();
        }

        private static void Write<T>(List<T> rows)
        {
            // Creating the folder first lets the very first write succeed; nothing happens when
            // the folder already exists.
            Directory.CreateDirectory(Settings.DataPath);
            File.WriteAllText(FileOf<T>(), JsonSerializer.Serialize(rows));
        }
    }

    /// <summary>
    /// The mapper's store (Resource, UrlLog).
    /// </summary>
    public class MapperStore : DataStore
    {
    }
}
