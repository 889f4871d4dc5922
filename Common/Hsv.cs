using System;
using RestSharp;
using Tool.Models;

namespace Tool.Common
{
    public static class Hsv
    {
        /// <summary>
        /// GET the URL; a request that got no answer is reported.
        /// </summary>
        public static IRestResponse Gpr(string url, Action<Progress> report)
        {
            var response = new RestClient(url).Execute(new RestRequest(Method.GET));
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                Obe.Msg(report, url + ": " + response.ErrorMessage);
            }
            return response;
        }
    }
}
