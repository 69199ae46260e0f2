// Stand-in for the maker's framework: HTTP requests. SendPOSTRequestWithResponseAsync runs on a
// worker thread and reports the outcome through RequestCompleted, with the response body in Data.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public class InternetHelper
    {
        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;

        /// <summary>Posts a form body to the address; with async the call returns at once and a failure is dropped.</summary>
        public bool SendPOSTRequestAsync(string url, byte[] data, bool async)
        {
            System.Func<bool> post = () =>
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.UploadData(url, "POST", data);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            };
            if (!async)
                return post();
            Task.Run(post);
            return true;
        }

        public void SendPOSTRequestWithResponseAsync(string url, byte[] body, bool useSystemProxy)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var result = new RequestCompletedEventArgs();
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    if (!useSystemProxy)
                        request.Proxy = null;
                    using (var requestStream = request.GetRequestStream())
                        requestStream.Write(body, 0, body.Length);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var responseStream = response.GetResponseStream())
                    {
                        var data = new MemoryStream();
                        responseStream.CopyTo(data);
                        data.Position = 0;
                        result.Data = data;
                        result.Successful = (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
                    }
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                var handler = RequestCompleted;
                if (handler != null)
                    handler(this, result);
            });
        }
    }
}
