/*
 * Extension methods on the shared Http wrapper that turn each request into a typed ApiResult. Post
 * and Put let the caller fill a dictionary that is serialized to JSON as the body. Every verb then
 * hands the same client object to GetResult, which reads the response from it. A success status
 * yields the deserialized value, while any other status shows a warning box and returns the status
 * with an error message.
 */
using Pridabex.LIMS.Models;
using Pridabex.Https;
using Pridabex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Pridabex.LIMS.Api
{
    public static class Extensions
    {
        /// <summary>
        /// Builds the header as schema, one space, then parameters; for example "Client" and
        /// "abc-xyz" give "Client abc-xyz".
        /// </summary>
        public static void SetAuth(this Http http, string schema, string parameters)
        {
            http.Client.Authorization = schema + " " + parameters;
        }

        public static ApiResult<T> Get<T>(this Http http, string url)
        {
            http.Get(url);            

            return GetResult<T>(http.Client);
        }

        public static ApiResult<T> Post<T>(this Http http, string url, Action<Dictionary<string, object>> dataAction)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // A null action leaves the dictionary empty, so the body is the serialization of an
            // empty dictionary.
            if (dataAction != null) dataAction(data);
            http.Post(url, data.ToJson());

            return GetResult<T>(http.Client);
        }

        public static ApiResult<T> Put<T>(this Http http, string url, Action<Dictionary<string, object>> dataAction)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (dataAction != null) dataAction(data);
            http.Put(url, data.ToJson());

            return GetResult<T>(http.Client);
        }

        public static ApiResult<T> Delete<T>(this Http http, string url)
        {
            http.Delete(url);

            return GetResult<T>(http.Client);
        }

        /// <summary>
        /// Reads the body before looking at the status, so the error path can parse it too. On
        /// failure only Status and Error are set; Value is not assigned.
        /// </summary>
        private static ApiResult<T> GetResult<T>(HttpClient http)
        {
            var content = http.GetString();
            if (http.IsSuccessStatus)
            {
                return new ApiResult<T>
                {
                    Status = http.Status,
                    Value = content.FromJson<T>()
                };
            }
            else
            {
                // get errors
                string message = null;
                JObject jo = null;
                try
                {
                    // an empty, plain-text or HTML body gives no message
                    jo = JsonConvert.DeserializeObject(content) as JObject;
                }
                catch (JsonException) { }
                if (jo != null && jo["ExceptionMessage"] != null)
                {
                    message = jo["ExceptionMessage"].Value<string>();
                }

                // Shown on every failed call, even when no message was found, and it blocks the
                // calling thread until dismissed.
                MessageBox.Show(message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return new ApiResult<T>
                {
                    Status = http.Status,
                    Error = message,
                };
            }
        }
    }
}
