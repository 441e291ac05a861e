// Stand-in for the lab's instrument server, which in a lab also commands the client PCs (unlock,
// shut down). It answers the client's api on loopback, reads its categories, devices, users and
// today's reservations from a JSON file (lims-data.json), and keeps clients, records, uploaded
// files and the commands left for a client while it runs. GET /clients lists the clients; a
// command is left with GET /command?status=SetUnlock|CloseWindows[&clientid=ID] (no clientid:
// every client).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LimsServer
{
    public class ApiException : Exception
    {
        public int Status { get; private set; }

        public ApiException(int status, string message) : base(message)
        {
            this.Status = status;
        }
    }

    public class Server
    {
        // The client's ClientStatus values
        private const int Unregisted = -1, Online = 1, Unlock = 2, SetUnlock = 3, CloseWindows = 4, Closing = 5, Closed = 9;

        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly string fileFolder;
        private readonly object sync = new object();
        private readonly List<JObject> clients = new List<JObject>();
        private readonly List<JObject> records = new List<JObject>();
        private readonly Dictionary<string, int> commands = new Dictionary<string, int>();
        private int nextId = 1;

        public Server(string dataFile, int port)
        {
            this.data = JObject.Parse(File.ReadAllText(dataFile));
            this.fileFolder = Path.Combine(Path.GetTempPath(), "lims-server-" + port);
            Directory.CreateDirectory(this.fileFolder);
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                while (this.listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = this.listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => this.Answer(context));
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            object result;
            try
            {
                string path = request.Url.AbsolutePath.Trim('/');
                if (path == "command")
                {
                    result = this.LeaveCommand(request.QueryString["clientid"], request.QueryString["status"]);
                }
                else if (path == "clients")
                {
                    lock (this.sync)
                    {
                        result = new JArray(this.clients.Select(c => c.DeepClone()));
                    }
                }
                else
                {
                    Server.CheckAuthorization(request.Headers["Authorization"]);
                    byte[] body;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        request.InputStream.CopyTo(stream);
                        body = stream.ToArray();
                    }
                    lock (this.sync)
                    {
                        result = this.Route(request.HttpMethod, path, request.QueryString["datasource"], request, body);
                    }
                }
            }
            catch (ApiException ex)
            {
                status = ex.Status;
                result = new JObject { { "ExceptionMessage", ex.Message } };
            }
            catch (Exception ex)
            {
                status = 500;
                result = new JObject { { "ExceptionMessage", ex.Message } };
            }

            byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        // "Client {nonce}-{signature}", the signature being Base64(MD5("{nonce}:CLIENT")).
        private static void CheckAuthorization(string header)
        {
            string[] parts = (header ?? "").Split(new[] { ' ' }, 2);
            int dash = parts.Length == 2 ? parts[1].IndexOf('-') : -1;
            if (parts[0] != "Client" || dash < 0)
            {
                throw new ApiException(401, "客户端未授权！");
            }
            string nonce = parts[1].Substring(0, dash);
            using (MD5 md5 = MD5.Create())
            {
                string signature = Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(nonce + ":CLIENT")));
                if (parts[1].Substring(dash + 1) != signature)
                {
                    throw new ApiException(401, "客户端未授权！");
                }
            }
        }

        private object Route(string method, string path, string source, HttpListenerRequest request, byte[] body)
        {
            JObject q = (request.ContentType ?? "").StartsWith("application/json") && body.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
            switch (method + " " + path + " " + source)
            {
                case "POST api/exec/exectable exec_get_categroies":
                    return this.data["Categories"];
                case "POST api/exec/exectable exec_get_devices":
                    return new JArray(this.data["Devices"].Where(d => (string)d["Category"] == (string)q["cateid"])
                        .Select(d => new JObject { { "Value", d["Value"] }, { "Text", d["Text"] } }));
                case "POST api/exec/exectable exec_get_applys":
                    string[] deviceIds = ((string)q["deviceids"] ?? "").Split(',');
                    return new JArray(this.Applys().Where(a => deviceIds.Contains((string)a["Device"])).Select(this.ToApply));
                case "POST api/exec/execobjects exec_get_update":
                    if ((string)this.data["Version"]["AppId"] != (string)q["appid"])
                    {
                        throw new ApiException(404, "未发布该应用！");
                    }
                    return this.data["Version"];
                case "POST api/exec/execobjects exec_client_regist":
                    return this.Regist(q);
                case "POST api/exec/execobjects exec_user_login":
                    return this.UserLogin((string)q["cardno"], ((string)q["deviceid"] ?? "").Split(','));
                case "POST api/exec/execobjects exec_record_save":
                    JObject record = new JObject
                    {
                        { "id", (this.nextId++).ToString() }, { "name", q["name"] }, { "attach", null }, { "dcreate", DateTime.Now },
                        { "studid", q["studid"] }, { "deviceid", q["deviceid"] }, { "applyid", q["applyid"] }, { "ended", false }
                    };
                    this.records.Add(record);
                    return new JObject { { "Id", record["id"] }, { "Name", record["name"] }, { "Attach", null } };
                case "POST api/exec/execobjects exec_client_online2":
                    int status = this.Report(q);
                    JToken apply = this.Applys().FirstOrDefault(a => (string)a["Id"] == (string)q["applyid"]);
                    return new JObject { { "Status", status }, { "EdTime", apply == null ? null : apply["EdTime"] } };
                case "POST api/exec/execobject exec_client_online":
                    return this.Report(q);
                case "POST api/exec/execsql exec_record_end":
                    JObject ended = this.FindRecord((string)q["recordid"]);
                    if (ended == null || (bool)ended["ended"])
                    {
                        return 0;
                    }
                    ended["ended"] = true;
                    return 1;
                case "POST api/auth/authuser ":
                    JToken user = this.data["Users"].FirstOrDefault(u => (string)u["LoginName"] == (string)q["uxiydz"] && (string)u["Password"] == (string)q["piwodp"]);
                    if (user == null)
                    {
                        throw new ApiException(400, "用户名或密码错误！");
                    }
                    return Server.ToUser(user);
                case "GET api/grid st_record":
                    return new JObject { { "rows", new JArray(this.records.Where(r => (string)r["studid"] == request.QueryString["studid"] && (string)r["deviceid"] == request.QueryString["deviceid"])
                        .Reverse().Select(r => new JObject { { "id", r["id"] }, { "name", r["name"] }, { "dcreate", r["dcreate"] }, { "attach", r["attach"] } })) } };
                case "PUT api/grid st_record":
                    JObject changed = this.FindRecord((string)q["id"]) ?? throw new ApiException(404, "档案不存在！");
                    changed["attach"] = q["attach"];
                    return new JObject { { "id", changed["id"] }, { "attach", changed["attach"] } };
                case "DELETE api/grid st_record":
                    JObject deleted = this.FindRecord(request.QueryString["id"]) ?? throw new ApiException(404, "档案不存在！");
                    this.records.Remove(deleted);
                    return new JObject { { "id", deleted["id"] } };
                case "POST api/file/uploadfile ":
                    return this.SaveFile(request.QueryString["folder"] ?? "files", request.ContentType, body);
                case "DELETE api/file/deletefile ":
                    string file = request.QueryString["file"] ?? "";
                    string full = Path.Combine(this.fileFolder, file);
                    if (file.Contains("..") || !File.Exists(full))
                    {
                        throw new ApiException(404, "文件不存在！");
                    }
                    File.Delete(full);
                    return new JObject { { "file", file } };
            }

            throw new ApiException(404, "未知的接口：" + method + " " + path + " " + source);
        }

        private JObject FindRecord(string id)
        {
            return this.records.FirstOrDefault(r => (string)r["id"] == id);
        }

        // Today's reservations, with their times as today's dates ("24:00" is the next midnight).
        private IEnumerable<JObject> Applys()
        {
            return this.data["Applys"].Select(a =>
            {
                JObject apply = (JObject)a.DeepClone();
                apply["StTime"] = DateTime.Today.Add(TimeSpan.Parse((string)a["From"]));
                apply["EdTime"] = DateTime.Today.Add((string)a["To"] == "24:00" ? TimeSpan.FromDays(1) : TimeSpan.Parse((string)a["To"]));
                return apply;
            }).OrderBy(a => (DateTime)a["StTime"]);
        }

        private JObject ToApply(JObject apply)
        {
            JToken user = this.data["Users"].First(u => (string)u["Id"] == (string)apply["UserId"]);
            DateTime st = (DateTime)apply["StTime"], ed = (DateTime)apply["EdTime"];
            return new JObject
            {
                { "Device_Id", apply["Device"] }, { "Yyrq", DateTime.Today }, { "Yysd", (string)apply["From"] + " ~ " + (string)apply["To"] },
                { "Hours", (decimal)(ed - st).TotalHours }, { "Mobile", user["Mobile"] }, { "Ktz_Name", user["Ktz_Name"] },
                { "XsType_Name", user["XsType_Name"] }, { "St_Name", user["UserName"] }
            };
        }

        private static JObject ToUser(JToken user)
        {
            return new JObject { { "Id", user["Id"] }, { "LoginName", user["LoginName"] }, { "UserName", user["UserName"] }, { "RefCode", user["RefCode"] } };
        }

        // A card number or a user id; the admin, or a user whose reservation on one of the devices
        // covers now.
        private JObject UserLogin(string cardNo, string[] deviceIds)
        {
            JToken user = this.data["Users"].FirstOrDefault(u => (string)u["CardNo"] == cardNo || (string)u["Id"] == cardNo);
            if (user == null)
            {
                throw new ApiException(400, "卡号未登记！");
            }
            JObject result = Server.ToUser(user);
            if ((string)user["LoginName"] == "admin")
            {
                return result;
            }

            DateTime now = DateTime.Now;
            JObject apply = this.Applys().FirstOrDefault(a => (string)a["UserId"] == (string)user["Id"] && deviceIds.Contains((string)a["Device"])
                && (DateTime)a["StTime"] <= now && now < (DateTime)a["EdTime"]);
            if (apply == null)
            {
                throw new ApiException(400, (string)user["UserName"] + "当前时段没有本机仪器的预约！");
            }
            result["Apply_Id"] = apply["Id"];
            result["StTime"] = apply["StTime"];
            result["EdTime"] = apply["EdTime"];
            return result;
        }

        // A client is known by its name; a new one gets an id and, without a name, a name too.
        private JObject Regist(JObject q)
        {
            string name = (string)q["clientname"];
            JObject client = this.clients.FirstOrDefault(c => name != "" && (string)c["name"] == name);
            if (client == null)
            {
                string id = Guid.NewGuid().ToString("N");
                client = new JObject { { "id", id }, { "name", string.IsNullOrEmpty(name) ? "PC-" + id.Substring(0, 6).ToUpper() : name } };
                this.clients.Add(client);
            }
            client["deviceid"] = q["deviceid"];
            client["version"] = q["version"];
            client["ipaddr"] = q["ipaddr"];

            return new JObject { { "id", client["id"] }, { "name", client["name"] } };
        }

        // Records what a client reports; answers the command left for it, once it has not yet
        // taken it up, else Online.
        private int Report(JObject q)
        {
            string id = (string)q["clientid"];
            JObject client = this.clients.FirstOrDefault(c => (string)c["id"] == id);
            if (client == null)
            {
                return Unregisted;
            }
            client["status"] = q["status"];
            client["setstatus"] = q["setstatus"];
            client["recordid"] = q["recordid"];

            int command, setStatus = (int?)q["setstatus"] ?? Online;
            if (this.commands.TryGetValue(id, out command))
            {
                bool done = command == SetUnlock ? setStatus == Unlock : setStatus == CloseWindows || setStatus == Closing || setStatus == Closed;
                if (!done)
                {
                    return command;
                }
                this.commands.Remove(id);
            }
            return Online;
        }

        private JObject LeaveCommand(string clientId, string status)
        {
            int command = status == "SetUnlock" ? SetUnlock : status == "CloseWindows" ? CloseWindows : 0;
            if (command == 0)
            {
                throw new ApiException(400, "status 只能是 SetUnlock 或 CloseWindows");
            }
            lock (this.sync)
            {
                List<string> ids = this.clients.Select(c => (string)c["id"]).Where(id => clientId == null || id == clientId).ToList();
                ids.ForEach(id => this.commands[id] = command);
                return new JObject { { "clients", new JArray(ids) }, { "status", status } };
            }
        }

        // The file part of a multipart form, kept as folder/yyyyMMdd/NNN_name; its path is the answer.
        private string SaveFile(string folder, string contentType, byte[] body)
        {
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"'));
            int start = Server.IndexOf(body, boundary, 0);
            int headEnd = Server.IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            int end = Server.IndexOf(body, boundary, headEnd);
            if (start < 0 || headEnd < 0 || end < 0)
            {
                throw new ApiException(400, "没有上传文件！");
            }
            string head = Encoding.UTF8.GetString(body, start, headEnd - start);
            int nameAt = head.IndexOf("filename=\"") + 10;
            string name = Path.GetFileName(head.Substring(nameAt, head.IndexOf('"', nameAt) - nameAt));
            string path = folder + "/" + DateTime.Now.ToString("yyyyMMdd") + "/" + (this.nextId++) + "_" + name;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(this.fileFolder, path)));
            using (FileStream file = File.Create(Path.Combine(this.fileFolder, path)))
            {
                file.Write(body, headEnd + 4, end - 2 - (headEnd + 4));
            }
            return path;
        }

        private static int IndexOf(byte[] data, byte[] part, int from)
        {
            for (int i = Math.Max(from, 0); i <= data.Length - part.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j])
                {
                    j++;
                }
                if (j == part.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public static class Program
    {
        // LimsServer.exe [port] [data file]: port 5000 and lims-data.json beside the exe by default.
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lims-data.json");
            new Server(dataFile, port).Start();
            Console.WriteLine("LIMS server stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
