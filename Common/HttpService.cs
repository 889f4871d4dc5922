using System;
using RestSharp;
using Tool.Models;

namespace Tool.Common
{
    public static class HttpService
    {
        /// <summary>
        /// GET the URL; a request that got no answer is reported.
        /// </summary>
        public static IRestResponse Get(string url, Action<Progress> report)
        {
            var response = new RestClient(url).Execute(new RestRequest(Method.GET));
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                Helper.Msg(report, url + ": " + response.ErrorMessage);
            }
            return response;
        }
    }
}
