// Stand-in for the maker's framework: HTTP requests. The ...Async requests run on a worker thread and
// report the outcome through RequestCompleted, with the response body in Data; a GET download also
// reports its progress and can be canceled. The address always comes from the caller.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public class InternetHelper
    {
        private volatile bool downloadCanceled;

        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;

        public bool IsDownloadCanceled
        {
            get { return downloadCanceled; }
        }

        /// <summary>Stops a running download; it then completes with what it had.</summary>
        public void CancelDownload()
        {
            downloadCanceled = true;
        }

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

        /// <summary>Downloads the address into output; RequestCompleted carries output as Data.</summary>
        public void SendGETRequestWithResponseAsync(string url, Stream output, bool useSystemProxy)
        {
            downloadCanceled = false;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var result = new RequestCompletedEventArgs { Data = output };
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    if (!useSystemProxy)
                        request.Proxy = null;
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var responseStream = response.GetResponseStream())
                    {
                        long total = response.ContentLength;
                        long done = 0;
                        var buffer = new byte[65536];
                        int read;
                        while (!downloadCanceled && (read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            var progress = DownloadProgressChanged;
                            if (progress != null)
                                progress(this, new DownloadProgressChangedEventArgs { DownloadedSize = done, TotalSize = total < 0 ? done : total });
                        }
                        result.Successful = (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
                    }
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }

                var canceled = DownloadCanceled;
                if (downloadCanceled && canceled != null)
                    canceled(this, new DownloadCanceledEventArgs());

                var handler = RequestCompleted;
                if (handler != null)
                    handler(this, result);
            });
        }
    }
}
