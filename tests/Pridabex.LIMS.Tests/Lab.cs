using LimsServer;
using Newtonsoft.Json.Linq;
using Pridabex.Config;
using Pridabex.LIMS.Api;
using Pridabex.LIMS.Auth;
using Pridabex.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pridabex.LIMS.Tests
{
    // One test's world: the lab server stand-in on a free loopback port with the data it ships
    // (changed where the test says), fresh settings in a temporary folder, a new session, the
    // client pointed at the server, and the modal dialogs answered on a WinForms timer.
    public sealed class Lab : IDisposable
    {
        /// <summary>
        /// SetUp binds the PC to this device, and the tests read the server's records for it.
        /// </summary>
        public const string Device1 = "6f1c2a10-3b4d-4e5f-8a9b-0c1d2e3f4a51";
        public const string Device2 = "6f1c2a10-3b4d-4e5f-8a9b-0c1d2e3f4a52";
        /// <summary>
        /// SetUp saves this, encoded, as unlock_pwd; UnlockNeedsTheAdminPassword types it with
        /// spaces around it.
        /// </summary>
        public const string AdminPwd = "admin888";

        public readonly string Url;
        public readonly string Folder;
        public readonly List<string> Messages = new List<string>();
        public DialogResult Answer = DialogResult.OK;
        private readonly Server server;
        /// <summary>
        /// A WinForms timer ticks only while this thread pumps messages, so dialogs are answered
        /// only inside a modal loop, Pump or Until.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly Dictionary<Type, Action<Form>> handlers = new Dictionary<Type, Action<Form>>();
        /// <summary>
        /// Each visible form is handled once; a form with no handler yet is dropped from this set
        /// again, so a handler added later still reaches it.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly HashSet<Form> quiet = new HashSet<Form>();

        public Lab(Action<JObject> changeData = null)
        {
            // A fresh folder per Lab, so no test sees another's settings, data, shutdown log or
            // copy of the server data.
            this.Folder = Path.Combine(Path.GetTempPath(), "lims-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lims-data.json")));
            changeData?.Invoke(data);
            // The shipped data is copied, so changeData alters only this test's server.
            File.WriteAllText(Path.Combine(this.Folder, "data.json"), data.ToString());
            int port = Lab.FreePort();
            this.server = new Server(Path.Combine(this.Folder, "data.json"), port);
            this.server.Start();
            this.Url = "http://127.0.0.1:" + port;

            // ShutdownLog reads the file named here, so the shutdown commands of a test land in
            // its own folder.
            Environment.SetEnvironmentVariable("SHUTDOWN_LOG", Path.Combine(this.Folder, "shutdown.log"));
            Environment.SetEnvironmentVariable("NETSH_WLAN_DIR", Path.Combine(this.Folder, "wlan"));
            Global.Config = new AppConfig(Path.Combine(this.Folder, "Pridabex.LIMS.json"));
            Global.Config.SetSetting("app_id", "lims-client");
            Global.Config.SetSetting("app_version", "v2.0.0");
            Global.Session = new Session();
            Webapi.InitWebApi(this.Url);
            this.timer.Tick += (s, e) => this.AnswerDialogs();
            this.timer.Start();
        }

        // Points the client at a loopback port where nothing answers, as before the first connect.
        public void Unreachable()
        {
            Webapi.InitWebApi("http://127.0.0.1:" + Lab.FreePort());
        }

        public string ShutdownLog
        {
            // Gives "" while nothing has been logged, so a test can assert that no shutdown ran.
            get { string log = Path.Combine(this.Folder, "shutdown.log"); return File.Exists(log) ? File.ReadAllText(log) : ""; }
        }

        // The settings that the settings screen saves, for a PC bound to Device1.
        public void SetUp()
        {
            AppConfig cfg = Global.Config;
            // Registers with an empty name, and the id and name from the answer are saved as the
            // client's own.
            JObject client = Webapi.PostClient(Device1, "", "v2.0.0", "127.0.0.1");
            cfg.SetSetting("client_id", client.GetValue<string>("id"));
            cfg.SetSetting("client_name", client.GetValue<string>("name"));
            cfg.SetSetting("server_url", this.Url);
            cfg.SetSetting("bind_category", "1");
            cfg.SetSetting("bind_resource", Device1);
            cfg.SetSetting("data_path", Path.Combine(this.Folder, "data"));
            cfg.SetSetting("unlock_pwd", AdminPwd.Encode(true));
            cfg.SetSetting("app_init", "true");
            cfg.Save();
        }

        public void On<T>(Action<T> answer) where T : Form
        {
            // A later handler for the same form type replaces the earlier one.
            this.handlers[typeof(T)] = form => answer((T)form);
        }

        // The lock screen as the tray opens it, shown without its modal loop; its heartbeat timer
        // is stopped, so that a test runs the heartbeat itself.
        public FrmMain OpenLockScreen()
        {
            FrmMain main = new FrmMain();
            // Stopped before Show, so the timer's callback never runs beside the calls a test
            // makes itself.
            this.StopHeartbeat(main);
            main.Show();
            Lab.Pump(200);
            return main;
        }

        // A card read as the reader types it: its keys, then Enter.
        public static void Swipe(FrmMain main, string card, Keys zero = Keys.D0)
        {
            foreach (char c in card)
            {
                // Keys.D0 is 48 and Keys.NumPad0 is 96, so '7' gives 55 (D7) or 103 (NumPad7); a
                // letter's upper case code is its Keys value, 'x' giving Keys.X.
                Lab.Call(main, "OnKeyUp", new KeyEventArgs(char.IsDigit(c) ? zero + (c - '0') : (Keys)char.ToUpper(c)));
            }
            Lab.Call(main, "OnKeyUp", new KeyEventArgs(Keys.Enter));
            Lab.Pump(100);
        }

        public void NameExperiment(string name)
        {
            this.On<FrmName>(form =>
            {
                Lab.Field<TextBox>(form, "txtName").Text = name;
                Lab.Call(form, "btnOk_Click");
            });
        }

        // 张三 swipes his card and names the experiment.
        public FrmMain StartExperiment(string name)
        {
            FrmMain main = this.OpenLockScreen();
            this.NameExperiment(name);
            Lab.Swipe(main, "1234567890");
            return main;
        }

        public JArray Clients()
        {
            using (WebClient web = new WebClient())
            {
                return JArray.Parse(web.DownloadString(this.Url + "/clients"));
            }
        }

        public void Command(string status)
        {
            new WebClient().DownloadString(this.Url + "/command?status=" + status);
        }

        private void StopHeartbeat(FrmMain main)
        {
            // AnswerDialogs calls this for every FrmMain it sees, including the ones
            // OpenLockScreen has already quieted, so each timer is disposed only once.
            if (!this.quiet.Add(main))
            {
                return;
            }
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Dispose(WaitHandle) sets the event once the callbacks already queued have
                // finished; the result of the 5 s wait is ignored, and the loop below waits on the
                // form's own count instead.
                Lab.Field<System.Threading.Timer>(main, "onlineTimer").Dispose(done);
                done.WaitOne(5000);
            }
            Lab.Until(() => Lab.Field<int>(main, "onlineRunning") == 0);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so that the
            // port can be bound again.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static T Field<T>(object target, string name)
        {
            // A Type as target means a static field; base types are walked because GetField does
            // not return a base class's private fields, and a name found nowhere ends in a
            // NullReferenceException.
            Type type = target as Type ?? target.GetType();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            while (type.GetField(name, flags) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(name, flags).GetValue(target is Type ? null : target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            // This does not find a base class's private methods, and a name with several overloads
            // throws AmbiguousMatchException.
            MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                // An event handler called with no arguments gets (null, EventArgs.Empty), so
                // Call(form, "btnOk_Click") works.
                return method.Invoke(target is Type ? null : target, args.Length == 0 && method.GetParameters().Length == 2 ? new object[] { null, EventArgs.Empty } : args);
            }
            catch (TargetInvocationException ex)
            {
                // The handler's own exception is rethrown with its stack, so a test sees it rather
                // than the reflection wrapper; the throw after it only satisfies the compiler.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        // Mono's message boxes that are open now.
        public static List<Form> MessageBoxes()
        {
            return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                // Runs the dialog timer and queued BeginInvoke calls while the test waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static bool Until(Func<bool> done, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked once more, so a condition met right at the deadline still counts.
            return done();
        }

        private void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // An invisible form is left unmarked, so it is handled once it shows.
                if (!form.Visible || !this.answered.Add(form))
                {
                    continue;
                }
                if (form is FrmMain)
                {
                    // A FrmMain opened by the code under test, not by OpenLockScreen, is quieted
                    // here too.
                    this.StopHeartbeat((FrmMain)form);
                }
                Action<Form> handler;
                if (form.GetType().Name == "MessageBoxForm")
                {
                    this.Messages.Add(Lab.Field<string>(form, "msgbox_text"));
                    // Setting DialogResult closes a modal box; None leaves it open, which the
                    // countdown tests rely on.
                    form.DialogResult = this.Answer;
                }
                else if (this.handlers.TryGetValue(form.GetType(), out handler))
                {
                    // run from the dialog's own loop, so that a message box it shows is answered
                    form.BeginInvoke(handler, form);
                }
                else
                {
                    this.answered.Remove(form);
                }
            }
        }

        public void Dispose()
        {
            // The timer goes first, so no dialog is answered during teardown.
            this.timer.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            Application.DoEvents();
            // The next test starts with nobody logged in.
            Global.Session = new Session();
            this.server.Stop();
            // Experiments move the current directory into this folder, so it is moved out before
            // the folder is deleted.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                Directory.Delete(this.Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
