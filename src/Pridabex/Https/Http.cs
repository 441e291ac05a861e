/*
 * Http is a process-wide singleton that owns one HttpClient. Its Get, Post, Put and Delete only
 * choose the method and pass a JSON body or none. HttpClient.Send performs the request and stores
 * the status code and body text. Callers then read these through Status, IsSuccessStatus and
 * GetString on the same thread that sent the request. Authorization, when set, is added to every
 * request, and FrmProgress's upload also reads it directly.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Pridabex.Https
{
    // Sends JSON requests. An answer with an error status is read like any other, not thrown;
    // a request that gets no answer throws.
    public class HttpClient
    {
        // The last answer is kept per thread, so that a request from a timer thread does not
        // replace the answer that the UI thread is about to read.
        private readonly ThreadLocal<int> status = new ThreadLocal<int>();
        private readonly ThreadLocal<string> content = new ThreadLocal<string>();

        public string Authorization { get; set; }
        /// <summary>
        /// This is 0 on a thread that has not sent a request yet, so IsSuccessStatus is false
        /// there.
        /// </summary>
        public int Status { get { return this.status.Value; } }
        public bool IsSuccessStatus { get { return this.Status >= 200 && this.Status < 300; } }

        public string GetString()
        {
            // This is the body of the last request sent from this thread, or null if the thread
            // has sent none.
            return this.content.Value;
        }

        internal void Send(string method, string url, string json)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (this.Authorization != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = this.Authorization;
            }
            // Without a body, no content type is set and the request stream is never opened.
            if (json != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json; charset=utf-8";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exception) when (exception.Response != null)
            {
                response = (HttpWebResponse)exception.Response;
            }

            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                this.status.Value = (int)response.StatusCode;
                this.content.Value = reader.ReadToEnd();
            }
        }
    }

    public class Http
    {
        private static readonly Http instance = new Http();

        public static Http Instance { get { return Http.instance; } }

        public HttpClient Client { get; private set; }

        /// <summary>
        /// The private constructor leaves the static instance as the only Http and, with it, the
        /// only shared client.
        /// </summary>
        private Http()
        {
            this.Client = new HttpClient();
        }

        public void Get(string url)
        {
            this.Client.Send("GET", url, null);
        }

        public void Post(string url, string json)
        {
            this.Client.Send("POST", url, json);
        }

        public void Put(string url, string json)
        {
            this.Client.Send("PUT", url, json);
        }

        public void Delete(string url)
        {
            this.Client.Send("DELETE", url, null);
        }
    }
}
