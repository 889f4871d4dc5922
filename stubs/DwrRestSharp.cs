// Stand-in for the maker's RestSharp helper library (DwrRestSharp), which is not to be had:
// only the members this program calls, written from their callers.
using System.IO;
using RestSharp;

namespace DwrRestSharp
{
    /// <summary>
    /// Page, stylesheet, other.
    /// </summary>
    public enum FileTypeEnum
    {
        A,
        D,
        G
    }

    public class FileTypeResult
    {
        public FileTypeEnum FileType { get; set; }
        public string Ext { get; set; }
    }

    public static class RestResponseExt
    {
        /// <summary>
        /// Types the answer by its content type; with ext, Ext is "html", "css" or the URL's extension.
        /// </summary>
        public static FileTypeResult GetFileType(this IRestResponse response, bool ext)
        {
            var type = (response.ContentType ?? "").ToLower();
            var result = new FileTypeResult { FileType = FileTypeEnum.G };
            if (type.Contains("html"))
            {
                result.FileType = FileTypeEnum.A;
                result.Ext = "html";
            }
            else if (type.Contains("text/css"))
            {
                result.FileType = FileTypeEnum.D;
                result.Ext = "css";
            }
            else
            {
                result.Ext = Path.GetExtension(response.ResponseUri?.AbsolutePath ?? "").TrimStart('.').ToLower();
            }
            if (!ext)
            {
                result.Ext = null;
            }
            return result;
        }
    }
}
