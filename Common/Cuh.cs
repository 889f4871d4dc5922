using System;
using System.Collections.Generic;
using DwrUtility;
using Tool.DataAccess;
using Tool.Models;

namespace Tool.Common
{
    public static class Cuh
    {
        private static readonly DtDa Da = new DtDa();

        private static readonly DmDa DaMapper = new DmDa();

        /// <summary>
        /// Writes the batch (insert A and C, update B); with map, files fetched go to the
        /// mapper as D33 and failed requests as Eum.
        /// </summary>
        public static void A<T>(List<T> rows, Dym dym, Action<D22> report, Tem tem,
            int k, Dlx dlx, bool map) where T : D60
        {
            Obe.Msg(report, Sn.Hw + dym.Dls.Count, k++);
            if (dlx.A.HasRow())
            {
                Da.Insert(dlx.A);
            }
            if (dlx.C.HasRow())
            {
                Da.Insert(dlx.C);
            }
            if (dlx.B.HasRow())
            {
                Da.Update(dlx.B);
            }
            if (!map)
            {
                return;
            }

            Obe.Msg(report, Sn.Hw + dym.Dls.Count, k);
            foreach (var row in rows)
            {
                var url = Aog.D(Obe.ToLus(row.ObjectUrl));
                if (Csg.A(row.HttpStatusCode))
                {
                    if (!dym.Ers.ContainsKey(url))
                    {
                        var log = new Eum { Url = row.ObjectUrl };
                        DaMapper.Insert(log);
                        dym.Ers.Add(url, log);
                    }
                }
                else if (!dym.Mps.ContainsKey(url))
                {
                    var file = new D33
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
                    dym.Mps.Add(url, file);
                }
            }
        }
    }
}
