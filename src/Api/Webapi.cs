/*
 * Client-side endpoints of the web API, with one static method per server call. A static base
 * address, replaced by InitWebApi, prefixes every URL, and all calls go through the single
 * Http.Instance using the extensions that wrap responses in ApiResult. Most methods post a small
 * dictionary of named parameters to a server data source and return only Value, which GetResult
 * does not set on a failed call. Login and GetUser return the whole ApiResult so the caller can
 * read the status and error.
 */
using Pridabex.LIMS.Models;
using Pridabex.Https;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Pridabex.LIMS.Api
{
    public sealed class Webapi
    {
        public const string AuthType = "Client";
        /// <summary>
        /// Base address used by every URL below; InitWebApi overwrites it, and calls made before
        /// that use this value.
        /// </summary>
        static string Server = "http://localhost:5000";

        public static string GetUploadUrl()
        {
            return $"{Webapi.Server}/api/file/uploadfile?app=app&folder=records";
        }

        /// <summary>
        /// Builds a credential from a 16-character random nonce and the Base64 MD5 of
        /// "nonce:CLIENT", joined by a hyphen as nonce-signature.
        /// </summary>
        public static string GetAuth()
        {
            string nonce = Md5Helper.GetRandom(16);
            string signature = Md5Helper.ComputeMd5(Webapi.AuthType.ToUpper(), nonce);

            return $"{nonce}-{signature}";
        }

        /// <summary>
        /// Should run before the other calls so they reach the intended server. The header is set
        /// once here, so every later request reuses the same nonce and signature.
        /// </summary>
        public static void InitWebApi(string server)
        {
            Webapi.Server = server;

            // auth has setted
            Http.Instance.SetAuth(Webapi.AuthType, Webapi.GetAuth());
        }

        /// <summary>
        /// Updater treats a null result as meaning there is no update.
        /// </summary>
        public static AppVersion GetVersion(string appId)
        {
            string uri = $"{Webapi.Server}/api/exec/execobjects?app=app&mod=client&datasource=exec_get_update";
            var req = Http.Instance.Post<AppVersion>(uri, (data) =>
            {
                data.Add("appid", appId);
                data.Add("apptype", "client");
            });

            return req.Value;
        }

        /// <summary>
        /// Returns the full result rather than Value, so the caller can tell a rejected login from
        /// a successful one by Status and Error.
        /// </summary>
        public static ApiResult<User> Login(string uid, string pwd)
        {
            string uri = $"{Webapi.Server}/api/auth/authuser?app=home&mod=login";
            var req = Http.Instance.Post<User>(uri, (data) =>
            {
                data.Add("uxiydz", uid);
                data.Add("piwodp", pwd);
                data.Add("persistent", "true");
            });

            return req;
        }

        /// <summary>
        /// Looks up the user for a card number and device id, again returning the whole result.
        /// </summary>
        public static ApiResult<User> GetUser(string cardNo, string resourceId)
        {
            string uri = $"{Webapi.Server}/api/exec/execobjects?app=app&mod=client&datasource=exec_user_login";
            var req = Http.Instance.Post<User>(uri, (data) =>
            {
                data.Add("cardno", cardNo);
                data.Add("deviceid", resourceId);
            });

            return req;
        }

        /// <summary>
        /// Posts the device ids as one string and returns the rows as a list.
        /// </summary>
        public static List<Apply> GetApplys(string resIds)
        {
            string uri = $"{Webapi.Server}/api/exec/exectable?app=app&mod=client&datasource=exec_get_applys";
            var req = Http.Instance.Post<List<Apply>>(uri, (data) =>
            {
                data.Add("deviceids", resIds);
            });

            return req.Value;
        }

        /// <summary>
        /// Passes both ids in the query string of a GET and returns the raw JSON object.
        /// </summary>
        public static JObject GetRecords(string studId, string resId)
        {
            string uri = $"{Webapi.Server}/api/grid?app=app&mod=client&datasource=st_record&studid={studId}&deviceid={resId}";
            var req = Http.Instance.Get<JObject>(uri);

            return req.Value;
        }

        /// <summary>
        /// Removes an uploaded file by its stored reference; Session.SetAttach calls this before
        /// replacing an attachment.
        /// </summary>
        public static JObject DeleteFile(string file)
        {
            string uri = $"{Webapi.Server}/api/file/deletefile?file={file}";
            var req = Http.Instance.Delete<JObject>(uri);

            return req.Value;
        }

        public static ListItem[] GetCategories()
        {
            string uri = $"{Webapi.Server}/api/exec/exectable?app=app&mod=client&datasource=exec_get_categroies";
            // A null action posts an empty dictionary, since the category list needs no
            // parameters.
            var req = Http.Instance.Post<ListItem[]>(uri, null);

            return req.Value;
        }

        public static ListItem[] GetDevices(string categoryId)
        {
            string uri = $"{Webapi.Server}/api/exec/exectable?app=app&mod=client&datasource=exec_get_devices";
            var req = Http.Instance.Post<ListItem[]>(uri, (data) =>
            {
                data.Add("cateid", categoryId);
            });

            return req.Value;
        }

        /// <summary>
        /// Registers this client with its bound device, name, version and IP address; the returned
        /// JSON is left for the caller to read.
        /// </summary>
        public static JObject PostClient(string resourceId, string clientName, string appVersion, string ipAddr)
        {
            string uri = $"{Webapi.Server}/api/exec/execobjects?app=app&mod=client&datasource=exec_client_regist";
            var req = Http.Instance.Post<JObject>(uri, (data) =>
            {
                data.Add("deviceid", resourceId);
                data.Add("clientname", clientName);
                data.Add("version", appVersion);
                data.Add("ipaddr", ipAddr);
            });

            return req.Value;
        }

        /// <summary>
        /// Sends the current and requested status as integers together with the record id; the
        /// reply maps to ClientStatus.
        /// </summary>
        public static ClientStatus PostOnline(string clientId, int status, int setStatus, string recordId)
        {
            string uri = $"{Webapi.Server}/api/exec/execobject?app=app&mod=client&datasource=exec_client_online";
            var req = Http.Instance.Post<ClientStatus>(uri, (data) =>
            {
                data.Add("clientid", clientId);
                data.Add("status", status);
                data.Add("setstatus", setStatus);
                data.Add("recordid", recordId);
            });

            return req.Value;
        }

        /// <summary>
        /// Takes the same parameters as PostOnline plus the apply id, but the reply wraps the
        /// status with an optional end time in OnlineStatus.
        /// </summary>
        public static OnlineStatus PostOnline2(string clientId, int status, int setStatus, string recordId, string applyId)
        {
            string uri = $"{Webapi.Server}/api/exec/execobjects?app=app&mod=client&datasource=exec_client_online2";
            var req = Http.Instance.Post<OnlineStatus>(uri, (data) =>
            {
                data.Add("clientid", clientId);
                data.Add("status", status);
                data.Add("setstatus", setStatus);
                data.Add("recordid", recordId);
                data.Add("applyid", applyId);
            });

            return req.Value;
        }

        /// <summary>
        /// Creates the usage record at login; Session.Login treats a null return as a failed login
        /// and clears the user.
        /// </summary>
        public static Record PostRecord(string userId, string studId, string clientId, string resourceId, string applyId, string name)
        {
            string uri = $"{Webapi.Server}/api/exec/execobjects?app=app&mod=client&datasource=exec_record_save";
            var req = Http.Instance.Post<Record>(uri, (data) =>
            {
                data.Add("userid", userId);
                data.Add("studid", studId);
                data.Add("clientid", clientId);
                data.Add("deviceid", resourceId);
                data.Add("applyid", applyId);
                data.Add("name", name);
            });

            return req.Value;
        }

        /// <summary>
        /// Sends only the id and attach fields of the record with a PUT; Session.UploadAttach calls
        /// it when an attachment is set.
        /// </summary>
        public static JObject PutRecord(string recordId, string attach)
        {
            string uri = $"{Webapi.Server}/api/grid?app=app&mod=client&datasource=st_record";
            var req = Http.Instance.Put<JObject>(uri, (data) =>
            {
                data.Add("id", recordId);
                data.Add("attach", attach);
            });

            return req.Value;
        }

        /// <summary>
        /// Returns the server's integer reply for ending the record.
        /// </summary>
        public static int EndRecord(string recordId)
        {
            string uri = $"{Webapi.Server}/api/exec/execsql?app=app&mod=client&datasource=exec_record_end";
            var req = Http.Instance.Post<int>(uri, (data) =>
            {
                data.Add("recordid", recordId);
            });

            return req.Value;
        }

        /// <summary>
        /// Deletes a record by the id placed in the query string.
        /// </summary>
        public static JObject DeleteRecord(string id)
        {
            string uri = $"{Webapi.Server}/api/grid?app=app&mod=client&datasource=st_record&id={id}";
            var req = Http.Instance.Delete<JObject>(uri);

            return req.Value;
        }
    }
}
