/*
 * The main full-screen form of a lab workstation, which stays maximized, topmost and locked until
 * someone logs in by card swipe, password or login dialog. The constructor fills the application
 * list and today's booking list, registers the client with the server, starts a background Wi-Fi
 * scan, and starts a one-shot timer that keeps rescheduling itself. That timer posts online status
 * and acts on the server's reply: it re-registers, unlocks remotely as admin, or runs a staged
 * shutdown. A one-second UI timer shows the clock and, for a logged-in non-admin, the remaining
 * booked time, logging out ten minutes after it runs out. For such a user InitForm builds a local
 * folder tree and a tree of server records, and the context menu can delete from either;
 * Global.Session holds the login state every path reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Pridabex.Desktop;
using Pridabex.Config;
using Pridabex.LIMS.Models;
using Pridabex.LIMS.Properties;
using Pridabex.Desktop.Icons;
using Pridabex.LIMS.Api;
using Newtonsoft.Json.Linq;
using Pridabex.Util;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

namespace Pridabex.LIMS
{
    public class FrmMain : Office2007Form
    {
        /// <summary>
        /// Created once in LoadApps and bound to smallList and largeList, so each icon it adds
        /// lands in the list view's 16px and 32px image lists.
        /// </summary>
        private IconManager iconManager;
        private ImageList smallList = new ImageList();
        private ImageList largeList = new ImageList();

        /// <summary>
        /// Raises CardReaded, handled by Reader_CardReaded to log in by card.
        /// </summary>
        private CardReader reader;

        /// <summary>
        /// rootFolder comes from the data_path setting; LoadFolders sets workFolder to
        /// rootFolder\LoginName and curFolder to workFolder\yyyyMMdd_RecordName.
        /// </summary>
        private string rootFolder;
        private string workFolder;
        private string curFolder;

        /// <summary>
        /// clientId is read from config and replaced when the server reports the client as
        /// unregistered.
        /// </summary>
        private string clientId;
        private string resourceId;
        /// <summary>
        /// Comma-separated resource list sent to the booking and user lookups; built in InitEvents
        /// from bind_resource plus bind_resources.
        /// </summary>
        private string resourceIds;

        private WifiManager wifiManager = new WifiManager();
        /// <summary>
        /// Status sent on every online post; also drives the shutdown sequence Online,
        /// CloseWindows, Closing, Closed and back to Online.
        /// </summary>
        private ClientStatus setStatus = ClientStatus.Online;
        /// <summary>
        /// Counts online cycles spent in Closed; it is reset to 0 when a shutdown command is
        /// accepted.
        /// </summary>
        private int times;

        /// <summary>
        /// True only while InitForm shows the logged-out state; SetWindowTopMost refocuses the
        /// window only while it is set.
        /// </summary>
        private bool isLocked;
        /// <summary>
        /// Read from lock_all (default true) in InitEvents before the constructor passes it to
        /// WinLock.LockAll, and passed again to UnlockAll on close.
        /// </summary>
        private bool lockAll = true;

        /// <summary>
        /// One-shot timer: its period is Infinite, and each callback schedules the next run in its
        /// finally block.
        /// </summary>
        private System.Threading.Timer onlineTimer;
        /// <summary>
        /// Re-entry guard for OnlineTimerCallback: 1 while a run is in progress, 0 otherwise,
        /// changed only through Interlocked.Exchange.
        /// </summary>
        private int onlineRunning;
        /// <summary>
        /// Delay in ms before the next callback; reset to 30000 at the start of each run, then
        /// lowered to 1000 after re-registration or remote unlock, 10000 during shutdown stages, or
        /// 5000 after a failed post.
        /// </summary>
        private int onlineTimerInterval = 30000;

        public FrmMain()
        {
            InitializeComponent();

            // Order matters: InitEvents must set resourceIds before LoadApplys queries with it,
            // and InitForm runs last so the lock state reflects the session.
            LoadApps();
            InitEvents();
            LoadApplys();
            InitForm();
            // The scan runs on a thread-pool task; LoadWifis moves its UI updates to the UI thread
            // through cmbWifi.Invoke.
            Task.Factory.StartNew(() =>
            {
                LoadWifis();
            });

            // Status polling runs on onlineTimer rather than the designer timer; dueTime 0 fires
            // the first callback at once on a pool thread.
            timerOnline.Enabled = false;
            onlineTimer = new System.Threading.Timer(OnlineTimerCallback, null, 0, Timeout.Infinite);

            WinLock.LockAll(lockAll);
        }

        /// <summary>
        /// Adds the fixed columns, then one row per booking returned for resourceIds.
        /// </summary>
        private void LoadApplys()
        {
            // Cancels every resize and pins NewWidth to the current width, so users cannot drag
            // columns wider or narrower.
            lstApply.ColumnWidthChanging += (o, e) =>
            {
                e.Cancel = true;
                e.NewWidth = lstApply.Columns[e.ColumnIndex].Width;
            };

            // Column order must match the string order of each row built below.
            lstApply.Columns.Add("id", "序号", 60, HorizontalAlignment.Center, 0);
            lstApply.Columns.Add("yysd", "预约时段", 110, HorizontalAlignment.Center, 0);
            lstApply.Columns.Add("hours", "时长(h)", 80, HorizontalAlignment.Center, 0);
            lstApply.Columns.Add("stud_name", "姓名", 100, HorizontalAlignment.Center, 0);
            lstApply.Columns.Add("stud_mobile", "手机", 100, HorizontalAlignment.Center, 0);
            lstApply.Columns.Add("xstype_name", "类别", 100, HorizontalAlignment.Center, 0);
            lstApply.Columns.Add("ktz_name", "课题组", 300);

            // Any failure in the lookup leaves the list empty, and the label then reports a count
            // of 0.
            var applys = new List<Apply>();
            try
            {
                applys = Webapi.GetApplys(resourceIds);
            }
            catch { };
            // Row numbers start at 1 and run in the order the server returned.
            int i = 1;
            foreach (var x in applys)
            {
                // The time slot has " ~ " replaced by "-", so "08:00 ~ 10:00" shows as
                // "08:00-10:00"; the group name gets a leading space because its column keeps the
                // default left alignment.
                ListViewItem item = new ListViewItem(new string[]
                {
                    string.Format("{0}",i++),
                    x.Yysd.Replace(" ~ ","-"),
                    string.Format("{0}",x.Hours),
                    x.St_Name,
                    x.Mobile,
                    x.XsType_Name,
                    " "+x.Ktz_Name
                });
                lstApply.Items.Add(item);
            }

            lblApply.Text = string.Format("当日预约日历（共 {0} 项）", applys.Count);
        }
        /// <summary>
        /// The image lists are set up only on the first call; later calls only append items.
        /// </summary>
        private void LoadApps()
        {
            if (iconManager == null)
            {
                smallList.ColorDepth = ColorDepth.Depth32Bit;
                largeList.ColorDepth = ColorDepth.Depth32Bit;

                smallList.ImageSize = new Size(16, 16);
                largeList.ImageSize = new Size(32, 32);
                lstView.SmallImageList = smallList;
                lstView.LargeImageList = largeList;

                iconManager = new IconManager(smallList, largeList);
            }

            if (Global.Config.Applications.Count > 0)
            {
                foreach (NameValueConfigData app in Global.Config.Applications)
                {
                    // AddFileIcon's return value is used as the item's image index; Tag keeps the
                    // configured path that lstView_MouseDoubleClick starts.
                    ListViewItem item = new ListViewItem(app.Name, iconManager.AddFileIcon(app.Value));

                    item.Tag = app.Value;
                    lstView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Reads identity and folder settings, hooks the card reader and keyboard filter, then
        /// registers this machine with the server.
        /// </summary>
        private void InitEvents()
        {
            AppConfig config = Global.Config;

            clientId = config.GetSetting("client_id", "");
            resourceId = config.GetSetting("bind_resource", "");
            string ids = config.GetSetting<string>("bind_resources", "");
            // For bind_resource "R1" and bind_resources "R2,R3" this gives "R1,R2,R3"; with no
            // extra ids it is just "R1".
            resourceIds = ids.HasValue() ? resourceId + "," + ids : resourceId;

            rootFolder = config.GetSetting("data_path", "");
            lockAll = config.GetSetting("lock_all", true);

            reader = new CardReader(this);
            reader.CardReaded += Reader_CardReaded;

            //注册键盘消息过滤器
            Application.AddMessageFilter(new KeyboardFilter());

            // Stays as the connecting message until the online callback reports success or
            // failure.
            lblTip.ForeColor = Color.OrangeRed;
            lblTip.Text = "服务器连接中……";

            try
            {
                string name = config.GetSetting<string>("client_name", "");
                string version = config.GetSetting<string>("app_version", "v1.0.0");

                // Builds "<first IPv4 address>,<hostname>"; if the host has no IPv4 address the
                // string starts with the comma.
                string ipStr = "";
                string hostname = Dns.GetHostName();
                foreach (var ipa in Dns.GetHostAddresses(hostname))
                {
                    if (ipa.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipStr = ipa.ToString();
                        break;
                    }
                }
                ipStr = ipStr + "," + hostname;

                // Errors are swallowed so the form still opens offline; the online callback
                // registers again if the server replies Unregisted.
                Webapi.PostClient(resourceId, name, version, ipStr);
            }
            catch { };
        }
        private void FrmMain_Load(object sender, EventArgs e)
        {
            AppConfig config = Global.Config;

            lblTitle.Text = config.GetSetting<string>("app_title", "实验室运行管理平台");
            // Version line and publish date are shown on two lines.
            lblVer.Text = "Ver" + config.GetSetting<string>("app_version", "") + "\n" + config.GetSetting<string>("app_pubdate", "");

            //标签面板定位
            splitApply.Size = new Size(880, splitApply.Parent.Height / 2);
            // Puts the booking panel in the lower half of its parent: for a parent 673 high it is
            // 336 high and placed at y 334.
            splitApply.Location = new Point(2, splitApply.Parent.Height / 2 - 2);
        }

        /// <summary>
        /// Runs every second on the UI thread.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            //显示时间
            lblTime.Text = DateTime.Now.ToString("yy-MM-dd\nHH:mm:ss");

            //显示剩余时间
            if (Global.Session.Logined && !Global.Session.IsAdmin)
            {
                // For a logged-in non-admin, StTime and EdTime must have values, because .Value
                // throws when they are empty.
                DateTime st = Global.Session.User.StTime.Value;
                DateTime ed = Global.Session.User.EdTime.Value;

                // An end time of midnight is shown as "24:00" so the slot does not read as ending
                // at "00:00".
                var edStr = (ed.Hour == 0 && ed.Minute == 0) ? "24:00" : ed.ToString("HH:mm");
                string info = "预约时段：" + st.ToString("HH:mm") + "~" + edStr;

                bool remain;
                // remain selects the label and colour; the checks below compare timeStr to exact
                // strings such as "00 : 05 : 00", so they depend on ToFromNow using that spaced
                // format.
                var timeStr = ed.ToFromNow(out remain, out TimeSpan ts);

                info = info + "\n" + (remain ? "剩余时间" : "超时时间") + "：" + timeStr;

                lblTip.Text = info;
                lblTip.ForeColor = remain ? Color.Green : Color.Red;

                if (remain)
                {
                    //截至前5分钟提示结束
                    if (timeStr == "00 : 05 : 00")
                    {
                        MsgHelper.ShowInfo("请在5分钟内完成实验！",5000);
                    }

                    //实验时间到提示保存退出
                    if (timeStr == "00 : 00 : 00")
                    {
                        MsgHelper.ShowInfo("实验时间到，请及时保存退出！",5000);
                    }
                }
                else
                {
                    //实验终止5分钟提示
                    if (timeStr == "00 : 05 : 00")
                    {
                        MsgHelper.ShowInfo("实验结束，请尽快退出！",5000);
                    }

                    //本地超时10分钟退出并锁屏
                    if (ts.TotalMinutes >= 10)
                    {
                        Global.Session.Logout();
                        InitForm();

                        MsgHelper.ShowInfo("实验结束10分钟未退出，已自动退出!",5000);
                        lblTip.ForeColor = Color.Green;
                        lblTip.Text = "服务器连接正常!";
                    }
                }
            }
        }
        private void timerOnline_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on a thread-pool thread; every UI change goes through BeginInvoke and only while
        /// the form is visible.
        /// </summary>
        private void OnlineTimerCallback(object state)
        {
            // Exchange returns the previous value, so a 1 means another run is active; this return
            // sits outside the try, so it does not reschedule, and the active run does that.
            if (Interlocked.Exchange(ref onlineRunning, 1) == 1)
            {
                return;
            }

            try
            {
                //默认进入30秒一次请求新周期
                onlineTimerInterval = 30000;

                //提交client信息
                try
                {
                    // The work state is 2 while working and 1 otherwise; record and apply ids go
                    // as empty strings when there is no record or no active work.
                    OnlineStatus os = Webapi.PostOnline2(clientId,
                        Global.Session.Working ? 2 : 1,
                        (int)setStatus,
                        Global.Session.Record == null ? "" : Global.Session.Record.Id,
                        Global.Session.Working ? Global.Session.User.Apply_Id : ""
                        );

                    ClientStatus status = os.Status;
                    // When unregistered, the client registers again and saves the new name and id
                    // to config so they survive a restart; the return skips all other handling
                    // this cycle, and the finally block still reschedules in 1 second.
                    if (status == ClientStatus.Unregisted)
                    {
                        //未注册，重新注册bind_resource并提取Id
                        AppConfig config = Global.Config;
                        string ip = NetHelper.GetIpAddr();
                        string name = config.GetSetting("client_name", "");
                        string version = config.GetSetting<string>("app_version", "v2.0.0");

                        JObject obj = Webapi.PostClient(resourceId, name, version, ip);
                        name = obj.GetValue("name", "");
                        clientId = obj.GetValue("id", "");

                        config.SetSetting("client_name", name);
                        config.SetSetting("client_id", clientId);
                        config.Save();

                        //加速刷新
                        onlineTimerInterval = 1000;
                        return;
                    }

                    // The server's end time replaces the session's, so timer_Tick shows the
                    // updated remaining time on its next tick.
                    if (Global.Session.Working)
                    {
                        //实时刷新学生个人实验截至时间
                        if (os.EdTime.HasValue)
                        {
                            Global.Session.User.EdTime = os.EdTime;
                        }
                    }

                    //实时刷新设置开锁
                    if (status == ClientStatus.SetUnlock)
                    {
                        // A remote unlock only acts while no one is logged in; the admin session
                        // then moves InitForm onto the UI thread, and setStatus Unlock is reported
                        // on the next post.
                        if (!Global.Session.Logined)
                        {
                            //以管理员身份登入
                            Global.Session.Login(new User
                            {
                                Id = "",
                                LoginName = "admin",
                                UserName = "管理员"
                            }, "");

                            if (this.Visible)
                            {
                                this.BeginInvoke(new MethodInvoker(() =>
                                {
                                    InitForm();
                                }));
                            }

                            //解锁完毕，维持Unlock状态
                            setStatus = ClientStatus.Unlock;
                            //加速解锁
                            onlineTimerInterval = 1000;
                        }
                    }

                    //实时关机指令
                    if (status == ClientStatus.CloseWindows)
                    {
                        //下次刷新录入状态为关机
                        if (setStatus == ClientStatus.Online)
                        {
                            // A shutdown command is accepted only from Online, and it restarts the
                            // cycle counter.
                            times = 0;
                            setStatus = ClientStatus.CloseWindows;
                        }
                    }
                    if (setStatus == ClientStatus.Closed)
                    {
                        // The comparison uses times before incrementing it: across Closed cycles
                        // it sees 0, 1, 2, 3, 4, and only on the fifth does 4 > 3 return the state
                        // to Online.
                        if (times++ > 3)
                        {
                            setStatus = ClientStatus.Online;
                        }
                    }

                    // The countdown runs only while no one is logged in, one stage per 10-second
                    // cycle: CloseWindows becomes Closing, then Closing becomes Closed, and from
                    // Closed a shutdown task is started.
                    if (!Global.Session.Logined)
                    {
                        if (setStatus == ClientStatus.CloseWindows)
                        {
                            setStatus = ClientStatus.Closing;

                            if (this.Visible)
                            {
                                this.BeginInvoke(new MethodInvoker(() =>
                                {
                                    lblTip.Text = "接收到服务端关机指令!\n将在30秒后关闭Windows!";
                                    lblTip.Refresh();
                                }));
                            }

                            //延迟实时刷新，进入10秒周期
                            onlineTimerInterval = 10000;
                        }
                        else if (setStatus == ClientStatus.Closing)
                        {
                            setStatus = ClientStatus.Closed;
                            if (this.Visible)
                            {
                                this.BeginInvoke(new MethodInvoker(() =>
                                {
                                    lblTip.Text = "接收到服务端关机指令!\n将在20秒后关闭Windows!";
                                    lblTip.Refresh();
                                }));
                            }

                            //延迟实时刷新，进入10秒周期
                            onlineTimerInterval = 10000;
                        }
                        else if (setStatus == ClientStatus.Closed)
                        {
                            if (this.Visible)
                            {
                                this.BeginInvoke(new MethodInvoker(() =>
                                {
                                    lblTip.Text = "接收到服务端关机指令!\n将在10秒后关闭Windows!";
                                    lblTip.Refresh();
                                }));
                            }

                            //延迟实时刷新，进入10秒周期
                            onlineTimerInterval = 10000;

                            // CloseWindows sleeps before calling shutdown, so it runs on its own
                            // task and lets this callback reach its finally block and reschedule.
                            Task.Factory.StartNew(() =>
                            {
                                CloseWindows(5);
                            });
                        }
                        else
                        {
                            // Logged out with no shutdown in progress, the label is set back to
                            // the normal connected text.
                            if (this.Visible)
                            {
                                this.BeginInvoke(new MethodInvoker(() =>
                                {
                                    lblTip.ForeColor = Color.Green;
                                    lblTip.Text = "服务器连接正常!";
                                }));
                            }
                        }
                    }
                    else if (Global.Session.IsAdmin)
                    {
                        if (this.Visible)
                        {
                            this.BeginInvoke(new MethodInvoker(() =>
                            {
                                lblTip.ForeColor = Color.Green;
                                lblTip.Text = "服务器连接正常!";
                            }));
                        }
                    }

                    // After a good post the Wi-Fi timer and picker are disabled; the catch below
                    // enables them again, so the Wi-Fi picker works only while the server cannot
                    // be reached.
                    if (this.Visible)
                    {
                        this.BeginInvoke(new MethodInvoker(() =>
                        {
                            try
                            {
                                timerWifi.Enabled = false;
                                cmbWifi.Enabled = false;
                            }
                            catch { }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    var msg = ex.GetMessage();

                    if (this.Visible)
                    {
                        this.BeginInvoke(new MethodInvoker(() =>
                        {
                            // The failure text replaces the label only when logged out or in admin
                            // mode; a student keeps the remaining-time text written by timer_Tick.
                            if (!Global.Session.Logined || Global.Session.IsAdmin)
                            {
                                lblTip.ForeColor = Color.Red;
                                lblTip.Text = "服务器连接失败!";
                            }

                            try
                            {
                                timerWifi.Enabled = true;
                                cmbWifi.Enabled = true;
                            }
                            catch { }
                        }));
                    }

                    //提高刷新实时刷新频率，5秒一次
                    onlineTimerInterval = 5000;
                }
            }
            finally
            {
                // The guard is cleared before rescheduling; Change is wrapped because the timer is
                // disposed in FormClosed, and Change then throws ObjectDisposedException.
                Interlocked.Exchange(ref onlineRunning, 0);
                try
                {
                    onlineTimer.Change(onlineTimerInterval, Timeout.Infinite);
                }
                catch { }
            }
        }
        /// <summary>
        /// Reports status 9 to the server, waits the given seconds, then asks Windows to shut down
        /// after the same delay; with 5 that is about 10 seconds in total, and with the default 0
        /// it happens at once.
        /// </summary>
        private void CloseWindows(int seconds = 0)
        {
            Webapi.PostOnline(clientId,
                9,
                9,
                Global.Session.Record == null ? "" : Global.Session.Record.Id
                );

            Thread.Sleep(seconds * 1000);

            Process.Start("shutdown.exe", string.Format("-s -t {0}", seconds));
        }

        /// <summary>
        /// A card only acts while logged out; errors from the lookup or dialogs are shown in an
        /// error box.
        /// </summary>
        private void Reader_CardReaded(string cardNo)
        {
            try
            {
                if (!Global.Session.Logined)
                {
                    //以卡读取用户信息
                    var result = Webapi.GetUser(cardNo, resourceIds);
                    if (result.Success && result.Value != null)
                    {
                        // A server user with LoginName "admin" gets an admin session with Id "0";
                        // anyone else goes through FrmName, and the form is refreshed only when
                        // that dialog returns OK.
                        if (result.Value.LoginName == "admin")
                        {
                            //以admin模式登入
                            Global.Session.Login(new User
                            {
                                Id = "0",
                                LoginName = result.Value.LoginName,
                                UserName = "管理员"
                            }, "");
                            InitForm();
                        }
                        else
                        {
                            //初始化表单信息
                            FrmName frmName = new FrmName(result.Value);

                            //显示将打开的应用程序
                            if (frmName.ShowDialog(this) == DialogResult.OK)
                            {
                                InitForm();
                            }
                            frmName.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHelper.ShowError(ex.GetMessage());
            }
        }
        /// <summary>
        /// Only while locked: if another window holds the foreground, focus is moved back to this
        /// form.
        /// </summary>
        private void SetWindowTopMost()
        {
            if (isLocked)
            {
                //强制激活本窗口
                if (NativeMethods.GetForegroundWindow() != this.Handle)
                {
                    NativeMethods.SetFocus(this.Handle);
                }
            }
        }

        /// <summary>
        /// Applies one of three states from Global.Session: admin (body hidden, exit allowed),
        /// student (work trees shown), or logged out (locked and topmost).
        /// </summary>
        private void InitForm()
        {
            lblUser.Text = "Hi，" + (Global.Session.Logined ? Global.Session.User.UserName : "Guest");

            //保持锁屏状态，子窗体无任务栏显示
            if (Global.Session.Logined)
            {
                //解锁全屏
                isLocked = false;
                TopMost = false;

                btnExit.Text = "退出";

                if (Global.Session.IsAdmin)
                {
                    splitBody.Visible = false;

                    btnUpload.Text = "登入";
                    btnSwitch.Text = "关机";

                    lblInfo.Text = "管理员模式，可退出锁屏，托盘区右键菜单进入系统配置或再次锁屏！";
                }
                else
                {
                    //初始化文件夹
                    LoadFolders();
                    // LoadFolders must run before the info line below, because it sets curFolder;
                    // this branch also needs Session.Record to be set.
                    LoadRecords();

                    //显示下面板
                    splitBody.Visible = true;

                    btnUpload.Text = "上传";
                    btnSwitch.Text = "切换";

                    lblInfo.Text = "实验名称：" + Global.Session.Record.Name + "\n工作目录：" + curFolder;
                }
            }
            else
            {
                lblInfo.Text = "请刷卡或登入解锁机器进行实验！";

                //锁定机器
                btnExit.Text = "解锁";
                btnUpload.Text = "登入";
                btnSwitch.Text = "关机";

                //隐藏下面板
                splitBody.Visible = false;

                // Set before SetWindowTopMost, which checks it.
                isLocked = true;

                TopMost = true;
                SetWindowTopMost();
            }

            // For every state the form is raised, activated, maximized and pushed to the
            // foreground.
            BringToFront();
            Focus();
            Activate();
            Refresh();

            //最大化
            NativeMethods.ShowWindow(Handle, NativeMethods.SW_Cmd.SW_MAXIMIZE);

            //将窗口设置到前台
            NativeMethods.SetForegroundWindow(Handle);
        }

        /// <summary>
        /// Called from the startup task and from timerWifi on the UI thread; Invoke works from
        /// both.
        /// </summary>
        private void LoadWifis()
        {
            try
            {
                List<WifiManager.WifiNetwork> wifis = wifiManager.GetConnectableNetworks();
                cmbWifi.Invoke(new MethodInvoker(() =>
                {
                    cmbWifi.Items.Clear();
                    if (wifis != null && wifis.Count > 0)
                    {
                        foreach (var wifi in wifis)
                        {
                            var item = new ComboBoxItem(wifi.Ssid, wifi.ToString());
                            item.Tag = wifi;
                            cmbWifi.Items.Add(item);
                            // Setting SelectedItem raises SelectedIndexChanged, but that handler
                            // connects only to a named network that is not connected, so
                            // preselecting here never starts a connection.
                            if (wifi.IsConnected || !wifi.Ssid.HasValue())
                            {
                                cmbWifi.SelectedItem = item;
                            }
                        }
                    }
                    else
                    {
                        var item = new ComboBoxItem("未发现WiFi无线网络");
                        item.Enabled = false;
                        cmbWifi.Items.Add(item);
                    }
                }));
            }
            catch
            {
                // A failed scan shows the same disabled placeholder as an empty result.
                cmbWifi.Invoke(new MethodInvoker(() =>
                {
                    cmbWifi.Items.Clear();
                    var item = new ComboBoxItem("未发现WiFi无线网络");
                    item.Enabled = false;
                    cmbWifi.Items.Add(item);
                }));
            }
        }
        /// <summary>
        /// The placeholder item has no Tag, so choosing it gives a null network and does nothing.
        /// </summary>
        private void cmbWifi_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = cmbWifi.SelectedItem as ComboBoxItem;
            var wifi = item == null ? null : item.Tag as WifiManager.WifiNetwork;
            if (wifi != null && wifi.Ssid.HasValue() && !wifi.IsConnected)
            {
                wifiManager.ConnectToWifi(wifi.Ssid);
            }
        }
        private void timerWifi_Tick(object sender, EventArgs e)
        {
            // Rescans only while visible; this timer is enabled only after a failed online post.
            if (this.Visible)
            {
                LoadWifis();
            }
        }

        /// <summary>
        /// Makes sure the user folder and today's record folder exist, makes the record folder the
        /// process's current directory, and rebuilds the local tree.
        /// </summary>
        private void LoadFolders()
        {
            TreeNode rootNode = treeLocal.Nodes[0];

            workFolder = Path.Combine(rootFolder, Global.Session.User.LoginName);
            if (!Directory.Exists(workFolder))
            {
                Directory.CreateDirectory(workFolder);
            }
            rootNode.Tag = workFolder;

            //创建当前节点
            string name = DateTime.Now.ToString("yyyyMMdd_") + Global.Session.Record.Name;
            // For record name "Assay" the folder is workFolder\yyyyMMdd_Assay using today's date;
            // a later run on the same day reuses it.
            curFolder = Path.Combine(workFolder, name);
            if (!Directory.Exists(curFolder))
            {
                Directory.CreateDirectory(curFolder);
            }
            Directory.SetCurrentDirectory(curFolder);

            //加载子目录
            LoadFolder(rootNode, workFolder);

            //定位当前节点
            TreeNode node = rootNode.Nodes.Find(name, false)[0];
            node.Expand();
            node.ForeColor = Color.Red;
            rootNode.Expand();

            treeLocal.SelectedNode = node;
            treeLocal.Focus();
        }
        /// <summary>
        /// Rebuilds the network tree from the server's "rows": one folder node per record and one
        /// file node per attachment.
        /// </summary>
        private void LoadRecords()
        {
            TreeNode root = treeNet.Nodes[0];
            root.Nodes.Clear();

            JObject records = Webapi.GetRecords(Global.Session.User.RefCode, resourceId);

            foreach (JObject rec in records.Value<JArray>("rows"))
            {
                // The node Name holds the record id, used later for lookups and deletes; the text
                // is the creation date as yyyyMMdd_ followed by the record name.
                TreeNode item = new TreeNode
                {
                    Name = rec.GetValue<string>("id"),
                    Text = rec.GetValue("dcreate", new DateTime()).ToString("yyyyMMdd_") + rec.GetValue<string>("name")
                };
                // Image 1 is the folder icon and 4 the file icon; other handlers treat ImageIndex
                // 4 as the mark of a file.
                item.ImageIndex = 1;
                item.SelectedImageIndex = 1;
                if (item.Name == Global.Session.Record.Id)
                {
                    item.ForeColor = Color.Red;
                }
                root.Nodes.Add(item);

                //文件列表
                string attach = rec.GetValue<string>("attach");
                if (!string.IsNullOrEmpty(attach))
                {
                    // attach is a comma-separated list; empty pieces from ",," or a trailing comma
                    // are skipped, and each piece becomes a node Name with its file name as text.
                    foreach (string sid in attach.Split(','))
                    {
                        if (!string.IsNullOrEmpty(sid))
                        {
                            TreeNode tn = new TreeNode();
                            tn.Name = sid;
                            tn.Text = Path.GetFileName(sid);
                            tn.ImageIndex = 4;
                            tn.SelectedImageIndex = 4;
                            item.Nodes.Add(tn);
                        }
                    }
                }
            }

            // Requires the listing to contain the current record, because indexing an empty Find
            // result throws.
            TreeNode node = root.Nodes.Find(Global.Session.Record.Id, false)[0];
            treeNet.SelectedNode = node;
            root.Expand();
        }
        /// <summary>
        /// Recursively rebuilds par's children from disk: subfolders first, each fully expanded in
        /// depth, then files; each Tag holds the full path used by delete and double-click.
        /// </summary>
        private void LoadFolder(TreeNode par, string dir)
        {
            //清空之前的数据
            par.Nodes.Clear();

            //添加目录
            string[] dirs = Directory.GetDirectories(dir);
            // Only the top level under the designer node named "root" is sorted; deeper folders
            // keep the order the file system returns.
            if (par.Name == "root")
            {
                Array.Sort(dirs, new Comparer());
            }
            foreach (string path in dirs)
            {
                var info = new DirectoryInfo(path);

                TreeNode node = new TreeNode();
                node.Name = info.Name;
                node.Text = info.Name;
                node.ImageIndex = 1;
                node.SelectedImageIndex = 1;
                node.Tag = path;

                par.Nodes.Add(node);

                //展开子目录
                LoadFolder(node, path);
            }

            //添加文件
            string[] files = Directory.GetFiles(dir);
            foreach (string path in files)
            {
                FileInfo file = new FileInfo(path);

                TreeNode node = new TreeNode();
                node.Name = file.Name;
                node.Text = file.Name;
                node.ImageIndex = 4;
                node.Tag = path;
                node.SelectedImageIndex = 4;
                par.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Admin exits the application; a student is asked to confirm before logging out; when
        /// logged out, the password dialog either closes the form or relocks it.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            if (Global.Session.Logined)
            {
                if (Global.Session.IsAdmin)
                {
                    //管理员退出
                    Global.Session.Logout();
                    Close();
                }
                else
                {
                    if (MsgHelper.ShowConfirm("确认实验完毕，相关资料已上传？") == DialogResult.OK)
                    {
                        Global.Session.Logout();
                        InitForm();

                        lblTip.Text = "实验已退出！";
                        lblTip.ForeColor = Color.Green;
                    }
                }
            }
            else
            {
                //解锁
                isLocked = false;

                FrmPwd frm = new FrmPwd();
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    // Closing triggers frmMain_FormClosed, which releases the WinLock lock.
                    Close();
                }
                else
                {
                    InitForm();
                }
            }
        }
        private void btnSwitch_Click(object sender, EventArgs e)
        {
            // While working the button switches processes; otherwise it asks to confirm and then
            // shuts down at once.
            if (Global.Session.Working)
            {
                //最小化前端进程
                Global.SwitchProcess(this.Handle);
            }
            else
            {
                if (MsgHelper.ShowConfirm("确认所有数据已保存，立即关机？") == DialogResult.OK)
                {
                    CloseWindows();
                }
            }
        }
        /// <summary>
        /// While working it uploads the current folder; otherwise it runs the login dialog, looks
        /// up the user and opens FrmName.
        /// </summary>
        private void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                if (Global.Session.Working)
                {
                    // An empty current folder skips the upload; GetFileSystemEntries counts both
                    // files and subfolders.
                    if (Directory.GetFileSystemEntries(curFolder).Length == 0)
                    {
                        MsgHelper.ShowWarning("未产生任何文件，无需上传档案！");
                        return;
                    }

                    FrmProgress frmProgress = new FrmProgress(curFolder);
                    if (frmProgress.ShowDialog(this) == DialogResult.OK)
                    {
                        LoadRecords();
                    }
                }
                else
                {
                    //解锁
                    isLocked = false;

                    FrmLogin frmLogin = new FrmLogin();
                    if (frmLogin.ShowDialog(this) == DialogResult.OK)
                    {
                        var result = Webapi.GetUser(frmLogin.User.Id, resourceIds);

                        if (result.Success && result.Value != null)
                        {
                            //初始化表单信息
                            FrmName frmName = new FrmName(result.Value);

                            //显示将打开的应用程序
                            if (frmName.ShowDialog(this) == DialogResult.OK)
                            {
                                InitForm();
                            }
                            else
                            {
                                // Both outcomes refresh the form, so a cancelled name dialog
                                // returns to the locked screen.
                                InitForm();
                            }
                            frmName.Dispose();
                        }
                    }
                    else
                    {
                        //失败或取消登入
                        InitForm();
                    }
                    frmLogin.Dispose();
                }
            }
            catch (Exception ex)
            {
                MsgHelper.ShowError(ex.GetMessage());
            }
        }

        /// <summary>
        /// KeyPreview is on, so the form sees Alt+F4 before any child control.
        /// </summary>
        private void Main_KeyDown(object sender, KeyEventArgs e)
        {
            //屏蔽ALT+F4
            if (e.Alt && e.KeyCode == Keys.F4)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Stops both timers before releasing the lock, so no callback runs on a closing form.
        /// </summary>
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            onlineTimer.Dispose();
            timer.Dispose();
            WinLock.UnlockAll(lockAll);
        }

        /// <summary>
        /// Double-clicking a folder reloads its children from disk; file nodes have no folder to
        /// read.
        /// </summary>
        private void treeLocal_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.ImageIndex != 4)
            {
                LoadFolder(e.Node, e.Node.Tag.ToString());
            }
        }
        /// <summary>
        /// Also attached to treeNet; expanded non-root folders switch to image 2 and collapsed ones
        /// back to 1, and the root is left alone.
        /// </summary>
        private void treeLocal_AfterExpand(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Parent != null && e.Node.ImageIndex != 4)
            {
                e.Node.ImageIndex = 2;
                e.Node.SelectedImageIndex = 2;
            }
        }
        private void treeLocal_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Parent != null && e.Node.ImageIndex != 4)
            {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }
        private void treeLocal_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The local root uses image 0 when selected, and the network root uses 3.
            if (e.Node.Parent == null)
            {
                e.Node.SelectedImageIndex = 0;
            }
        }
        private void treeNet_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Parent == null)
            {
                e.Node.SelectedImageIndex = 3;
            }
        }

        private void treeLocal_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The node is selected first so mnuDelete acts on the clicked node; the root and
                // red current nodes never get the menu.
                treeLocal.SelectedNode = e.Node;
                if (e.Node.Parent != null && e.Node.ForeColor != Color.Red)
                {
                    e.Node.ContextMenuStrip = ctxMenu;
                }
            }
        }
        private void treeNet_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                treeNet.SelectedNode = e.Node;
                if (e.Node.Parent != null && e.Node.ForeColor != Color.Red)
                {
                    e.Node.ContextMenuStrip = ctxMenu;
                }
            }
        }
        private void mnuDelete_Click(object sender, EventArgs e)
        {
            // The target tree is read before the question box opens, because the dialog takes
            // focus away from the tree.
            bool local = treeLocal.Focused;
            if (MsgHelper.ShowQuestion("确认要删除吗？") == DialogResult.Yes)
            {
                if (local)
                {
                    string path = treeLocal.SelectedNode.Tag.ToString();
                    if (treeLocal.SelectedNode.ImageIndex == 4)
                    {
                        File.Delete(path);
                    }
                    else
                    {
                        // Folders are deleted recursively, then LoadFolders rebuilds the tree and
                        // recreates today's folder if it was removed.
                        Directory.Delete(path, true);
                    }
                    LoadFolders();
                }
                else
                {
                    string sid = treeNet.SelectedNode.Name;
                    // Deleting a record first deletes each attached file on the server, then the
                    // record itself.
                    if (treeNet.SelectedNode.ImageIndex != 4)
                    {
                        //删除attach中的附件
                        foreach (TreeNode node in treeNet.SelectedNode.Nodes)
                        {
                            Webapi.DeleteFile(node.Name);
                        }
                        //删除档案
                        Webapi.DeleteRecord(sid);
                    }
                    else
                    {
                        //先删除文件
                        Webapi.DeleteFile(sid);

                        //再删除附件数据，其余附件保留
                        TreeNode record = treeNet.SelectedNode.Parent;
                        treeNet.SelectedNode.Remove();
                        // Deleting one file removes its node first, so the record is saved with
                        // the remaining node names joined by commas; with attachments a,b,c and b
                        // deleted it saves "a,c".
                        Webapi.PutRecord(record.Name, record.Nodes.Join<TreeNode>(n => n.Name, ","));
                    }
                    LoadRecords();
                }
            }
        }

        private void lstView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lstView.SelectedItems.Count > 0)
            {
                // Tag holds the configured path set in LoadApps.
                Global.StartProcess(lstView.SelectedItems[0].Tag.ToString());
            }
        }

        #region Designer

        /// <summary>
        /// Owns the designer timers, image lists and context menu, which Dispose releases through
        /// it.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnSwitch;
        private System.Windows.Forms.SplitContainer splitForm;
        private System.Windows.Forms.SplitContainer splitBody;
        private System.Windows.Forms.SplitContainer splitTop;
        private LabelX lblTitle;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListView lstView;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.TreeView treeLocal;
        private System.Windows.Forms.ImageList imgList;
        private System.Windows.Forms.TreeView treeNet;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.PictureBox pic;
        private System.Windows.Forms.ContextMenuStrip ctxMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuDelete;
        private LabelX lblVer;
        private LabelX lblTime;
        /// <summary>
        /// One-second clock and remaining-time timer.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label lblTip;
        /// <summary>
        /// Enabled by the designer but turned off in the constructor; polling runs on onlineTimer.
        /// </summary>
        private System.Windows.Forms.Timer timerOnline;
        private ComboBoxEx cmbWifi;
        /// <summary>
        /// 15-second rescan; it starts disabled and is switched on and off by the online callback.
        /// </summary>
        private System.Windows.Forms.Timer timerWifi;
        private ListViewEx lstApply;
        /// <summary>
        /// Set as lstApply's small image list; with no images shown, its 35-pixel height sets the
        /// booking rows' height.
        /// </summary>
        private System.Windows.Forms.ImageList lstImage;
        private System.Windows.Forms.SplitContainer splitApply;
        private System.Windows.Forms.Label lblApply;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout for a borderless, maximized form hidden from the taskbar; the local root is named
        /// "root" for LoadFolder's sort check, and imgList's five images give the indices used by
        /// the trees.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode netRootNode = new System.Windows.Forms.TreeNode("网络实验档案");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            System.Windows.Forms.TreeNode localRootNode = new System.Windows.Forms.TreeNode("本地实验档案");
            this.btnExit = new System.Windows.Forms.Button();
            this.btnSwitch = new System.Windows.Forms.Button();
            this.splitForm = new System.Windows.Forms.SplitContainer();
            this.splitTop = new System.Windows.Forms.SplitContainer();
            this.lblVer = new DevComponents.DotNetBar.LabelX();
            this.lblTime = new DevComponents.DotNetBar.LabelX();
            this.lblTitle = new DevComponents.DotNetBar.LabelX();
            this.cmbWifi = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            this.lblTip = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.btnUpload = new System.Windows.Forms.Button();
            this.splitBody = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstView = new System.Windows.Forms.ListView();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.treeNet = new System.Windows.Forms.TreeView();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.treeLocal = new System.Windows.Forms.TreeView();
            this.splitApply = new System.Windows.Forms.SplitContainer();
            this.lblApply = new System.Windows.Forms.Label();
            this.lstApply = new DevComponents.DotNetBar.Controls.ListViewEx();
            this.lstImage = new System.Windows.Forms.ImageList(this.components);
            this.pic = new System.Windows.Forms.PictureBox();
            this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.timerOnline = new System.Windows.Forms.Timer(this.components);
            this.timerWifi = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitForm)).BeginInit();
            this.splitForm.Panel1.SuspendLayout();
            this.splitForm.Panel2.SuspendLayout();
            this.splitForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitTop)).BeginInit();
            this.splitTop.Panel1.SuspendLayout();
            this.splitTop.Panel2.SuspendLayout();
            this.splitTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitBody)).BeginInit();
            this.splitBody.Panel1.SuspendLayout();
            this.splitBody.Panel2.SuspendLayout();
            this.splitBody.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitApply)).BeginInit();
            this.splitApply.Panel1.SuspendLayout();
            this.splitApply.Panel2.SuspendLayout();
            this.splitApply.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.ctxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnExit
            // 
            this.btnExit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.btnExit.Font = new System.Drawing.Font("微软雅黑", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnExit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnExit.Location = new System.Drawing.Point(1207, 10);
            this.btnExit.Margin = new System.Windows.Forms.Padding(0);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(120, 60);
            this.btnExit.TabIndex = 0;
            this.btnExit.Text = "退出";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnSwitch
            // 
            this.btnSwitch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSwitch.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.btnSwitch.Font = new System.Drawing.Font("微软雅黑", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSwitch.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSwitch.Location = new System.Drawing.Point(1487, 10);
            this.btnSwitch.Margin = new System.Windows.Forms.Padding(0);
            this.btnSwitch.Name = "btnSwitch";
            this.btnSwitch.Size = new System.Drawing.Size(120, 60);
            this.btnSwitch.TabIndex = 0;
            this.btnSwitch.Text = "切换";
            this.btnSwitch.UseVisualStyleBackColor = false;
            this.btnSwitch.Click += new System.EventHandler(this.btnSwitch_Click);
            // 
            // splitForm
            // 
            this.splitForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitForm.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitForm.IsSplitterFixed = true;
            this.splitForm.Location = new System.Drawing.Point(0, 0);
            this.splitForm.Margin = new System.Windows.Forms.Padding(0);
            this.splitForm.Name = "splitForm";
            this.splitForm.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitForm.Panel1.Controls.Add(this.splitTop);
            this.splitForm.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitForm.Panel2.Controls.Add(this.splitBody);
            this.splitForm.Panel2.Controls.Add(this.splitApply);
            this.splitForm.Panel2.Controls.Add(this.pic);
            this.splitForm.Size = new System.Drawing.Size(1620, 836);
            this.splitForm.SplitterDistance = 162;
            this.splitForm.SplitterWidth = 1;
            this.splitForm.TabIndex = 3;
            // 
            // splitTop
            // 
            this.splitTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTop.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitTop.IsSplitterFixed = true;
            this.splitTop.Location = new System.Drawing.Point(0, 0);
            this.splitTop.Margin = new System.Windows.Forms.Padding(0);
            this.splitTop.Name = "splitTop";
            this.splitTop.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitTop.Panel1.Controls.Add(this.lblVer);
            this.splitTop.Panel1.Controls.Add(this.lblTime);
            this.splitTop.Panel1.Controls.Add(this.lblTitle);
            this.splitTop.Panel1.Controls.Add(this.cmbWifi);
            this.splitTop.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitTop.Panel2.Controls.Add(this.lblTip);
            this.splitTop.Panel2.Controls.Add(this.lblInfo);
            this.splitTop.Panel2.Controls.Add(this.lblUser);
            this.splitTop.Panel2.Controls.Add(this.btnExit);
            this.splitTop.Panel2.Controls.Add(this.btnUpload);
            this.splitTop.Panel2.Controls.Add(this.btnSwitch);
            this.splitTop.Size = new System.Drawing.Size(1620, 162);
            this.splitTop.SplitterDistance = 80;
            this.splitTop.SplitterWidth = 1;
            this.splitTop.TabIndex = 0;
            // 
            // lblVer
            // 
            this.lblVer.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.lblVer.BackgroundStyle.BackColorSchemePart = (DevComponents.DotNetBar.eColorSchemePart)64;
            this.lblVer.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblVer.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVer.Location = new System.Drawing.Point(1487, 20);
            this.lblVer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblVer.Name = "lblVer";
            this.lblVer.Size = new System.Drawing.Size(120, 50);
            this.lblVer.TabIndex = 5;
            this.lblVer.TextAlignment = System.Drawing.StringAlignment.Far;
            // 
            // lblTime
            // 
            this.lblTime.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblTime.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTime.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTime.Location = new System.Drawing.Point(10, 20);
            this.lblTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(120, 50);
            this.lblTime.TabIndex = 5;
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblTitle.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblTitle.Location = new System.Drawing.Point(189, 10);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(1000, 70);
            this.lblTitle.TabIndex = 4;
            this.lblTitle.Text = "星海理工实验室仪器运行管理平台";
            this.lblTitle.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // cmbWifi
            // 
            this.cmbWifi.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cmbWifi.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWifi.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cmbWifi.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbWifi.ItemHeight = 31;
            this.cmbWifi.Location = new System.Drawing.Point(1210, 30);
            this.cmbWifi.Name = "cmbWifi";
            this.cmbWifi.Size = new System.Drawing.Size(254, 39);
            this.cmbWifi.TabIndex = 0;
            this.cmbWifi.SelectedIndexChanged += new System.EventHandler(this.cmbWifi_SelectedIndexChanged);
            // 
            // lblTip
            // 
            this.lblTip.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.lblTip.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblTip.ForeColor = System.Drawing.Color.Green;
            this.lblTip.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTip.Location = new System.Drawing.Point(270, 10);
            this.lblTip.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTip.Name = "lblTip";
            this.lblTip.Padding = new System.Windows.Forms.Padding(8);
            this.lblTip.Size = new System.Drawing.Size(250, 60);
            this.lblTip.TabIndex = 1;
            this.lblTip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblInfo.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.lblInfo.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblInfo.ForeColor = System.Drawing.Color.Green;
            this.lblInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblInfo.Location = new System.Drawing.Point(530, 10);
            this.lblInfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Padding = new System.Windows.Forms.Padding(8);
            this.lblInfo.Size = new System.Drawing.Size(657, 60);
            this.lblInfo.TabIndex = 1;
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblUser
            // 
            this.lblUser.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.lblUser.Font = new System.Drawing.Font("微软雅黑", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblUser.ForeColor = System.Drawing.Color.Green;
            this.lblUser.Location = new System.Drawing.Point(10, 10);
            this.lblUser.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUser.Name = "lblUser";
            this.lblUser.Padding = new System.Windows.Forms.Padding(8);
            this.lblUser.Size = new System.Drawing.Size(250, 60);
            this.lblUser.TabIndex = 1;
            this.lblUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnUpload
            // 
            this.btnUpload.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnUpload.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.btnUpload.Font = new System.Drawing.Font("微软雅黑", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnUpload.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnUpload.Location = new System.Drawing.Point(1347, 10);
            this.btnUpload.Margin = new System.Windows.Forms.Padding(0);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(120, 60);
            this.btnUpload.TabIndex = 0;
            this.btnUpload.Text = "上传";
            this.btnUpload.UseVisualStyleBackColor = false;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // splitBody
            // 
            this.splitBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitBody.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitBody.IsSplitterFixed = true;
            this.splitBody.Location = new System.Drawing.Point(0, 0);
            this.splitBody.Margin = new System.Windows.Forms.Padding(4);
            this.splitBody.Name = "splitBody";
            this.splitBody.Panel1.Controls.Add(this.groupBox1);
            this.splitBody.Panel2.Controls.Add(this.groupBox2);
            this.splitBody.Size = new System.Drawing.Size(1620, 673);
            this.splitBody.SplitterDistance = 270;
            this.splitBody.SplitterWidth = 1;
            this.splitBody.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.lstView);
            this.groupBox1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox1.Location = new System.Drawing.Point(10, 10);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(0);
            this.groupBox1.Size = new System.Drawing.Size(250, 646);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "我的应用";
            // 
            // lstView
            // 
            this.lstView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lstView.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.lstView.HideSelection = false;
            this.lstView.LabelEdit = true;
            this.lstView.Location = new System.Drawing.Point(8, 22);
            this.lstView.Margin = new System.Windows.Forms.Padding(4);
            this.lstView.MultiSelect = false;
            this.lstView.Name = "lstView";
            this.lstView.ShowItemToolTips = true;
            this.lstView.Size = new System.Drawing.Size(234, 616);
            this.lstView.TabIndex = 0;
            this.lstView.UseCompatibleStateImageBehavior = false;
            this.lstView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstView_MouseDoubleClick);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.treeNet);
            this.groupBox2.Controls.Add(this.treeLocal);
            this.groupBox2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox2.Location = new System.Drawing.Point(5, 10);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(1361, 646);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "我的工作区";
            // 
            // treeNet
            // 
            this.treeNet.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.treeNet.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeNet.FullRowSelect = true;
            this.treeNet.HideSelection = false;
            this.treeNet.ImageIndex = 3;
            this.treeNet.ImageList = this.imgList;
            this.treeNet.Indent = 20;
            this.treeNet.ItemHeight = 30;
            this.treeNet.Location = new System.Drawing.Point(961, 22);
            this.treeNet.Margin = new System.Windows.Forms.Padding(4);
            this.treeNet.Name = "treeNet";
            netRootNode.Checked = true;
            netRootNode.Name = "节点0";
            netRootNode.Text = "网络实验档案";
            this.treeNet.Nodes.AddRange(new System.Windows.Forms.TreeNode[] { netRootNode });
            this.treeNet.SelectedImageIndex = 3;
            this.treeNet.ShowNodeToolTips = true;
            this.treeNet.ShowRootLines = false;
            this.treeNet.Size = new System.Drawing.Size(385, 616);
            this.treeNet.TabIndex = 0;
            this.treeNet.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeLocal_AfterCollapse);
            this.treeNet.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeLocal_AfterExpand);
            this.treeNet.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeNet_AfterSelect);
            this.treeNet.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeNet_NodeMouseClick);
            // 
            // imgList
            // 
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Transparent;
            this.imgList.Images.SetKeyName(0, "ViewDisplayInColor.png");
            this.imgList.Images.SetKeyName(1, "FolderList32.png");
            this.imgList.Images.SetKeyName(2, "FileOpen.png");
            this.imgList.Images.SetKeyName(3, "BlogCategoryInsert.png");
            this.imgList.Images.SetKeyName(4, "file.png");
            // 
            // treeLocal
            // 
            this.treeLocal.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.treeLocal.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeLocal.FullRowSelect = true;
            this.treeLocal.HideSelection = false;
            this.treeLocal.ImageIndex = 0;
            this.treeLocal.ImageList = this.imgList;
            this.treeLocal.Indent = 20;
            this.treeLocal.ItemHeight = 30;
            this.treeLocal.Location = new System.Drawing.Point(15, 22);
            this.treeLocal.Margin = new System.Windows.Forms.Padding(4);
            this.treeLocal.Name = "treeLocal";
            localRootNode.Checked = true;
            localRootNode.Name = "root";
            localRootNode.Text = "本地实验档案";
            this.treeLocal.Nodes.AddRange(new System.Windows.Forms.TreeNode[] { localRootNode });
            this.treeLocal.SelectedImageIndex = 1;
            this.treeLocal.ShowNodeToolTips = true;
            this.treeLocal.ShowRootLines = false;
            this.treeLocal.Size = new System.Drawing.Size(926, 616);
            this.treeLocal.TabIndex = 0;
            this.treeLocal.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeLocal_AfterCollapse);
            this.treeLocal.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeLocal_AfterExpand);
            this.treeLocal.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeLocal_AfterSelect);
            this.treeLocal.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeLocal_NodeMouseClick);
            this.treeLocal.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeLocal_NodeMouseDoubleClick);
            // 
            // splitApply
            // 
            this.splitApply.IsSplitterFixed = true;
            this.splitApply.Location = new System.Drawing.Point(0, 0);
            this.splitApply.Name = "splitApply";
            this.splitApply.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitApply.Panel1.Controls.Add(this.lblApply);
            this.splitApply.Panel2.Controls.Add(this.lstApply);
            this.splitApply.Size = new System.Drawing.Size(770, 400);
            this.splitApply.SplitterDistance = 30;
            this.splitApply.SplitterWidth = 1;
            this.splitApply.TabIndex = 4;
            // 
            // lblApply
            // 
            this.lblApply.BackColor = System.Drawing.Color.DarkOrange;
            this.lblApply.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblApply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblApply.Font = new System.Drawing.Font("微软雅黑", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblApply.ForeColor = System.Drawing.Color.White;
            this.lblApply.Location = new System.Drawing.Point(0, 0);
            this.lblApply.Name = "lblApply";
            this.lblApply.Size = new System.Drawing.Size(770, 30);
            this.lblApply.TabIndex = 0;
            this.lblApply.Text = "当日预约日历";
            this.lblApply.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lstApply
            // 
            this.lstApply.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lstApply.ColumnHeaderFont = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lstApply.DisabledBackColor = System.Drawing.Color.Empty;
            this.lstApply.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstApply.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lstApply.GridLines = true;
            this.lstApply.HideSelection = false;
            this.lstApply.LabelWrap = false;
            this.lstApply.Location = new System.Drawing.Point(0, 0);
            this.lstApply.MultiSelect = false;
            this.lstApply.Name = "lstApply";
            this.lstApply.ShowGroups = false;
            this.lstApply.Size = new System.Drawing.Size(770, 369);
            this.lstApply.SmallImageList = this.lstImage;
            this.lstApply.TabIndex = 1;
            this.lstApply.TabStop = false;
            this.lstApply.UseCompatibleStateImageBehavior = false;
            this.lstApply.View = System.Windows.Forms.View.Details;
            // 
            // lstImage
            // 
            this.lstImage.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.lstImage.ImageSize = new System.Drawing.Size(1, 35);
            this.lstImage.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // pic
            // 
            this.pic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pic.Image = Resources.bg0;
            this.pic.Location = new System.Drawing.Point(0, 0);
            this.pic.Margin = new System.Windows.Forms.Padding(4);
            this.pic.Name = "pic";
            this.pic.Size = new System.Drawing.Size(1620, 673);
            this.pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pic.TabIndex = 1;
            this.pic.TabStop = false;
            // 
            // ctxMenu
            // 
            this.ctxMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuDelete });
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.Size = new System.Drawing.Size(130, 36);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Image = Resources.del;
            this.mnuDelete.Name = "mnuDelete";
            this.mnuDelete.Size = new System.Drawing.Size(129, 32);
            this.mnuDelete.Text = " 删除";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // timerOnline
            // 
            this.timerOnline.Enabled = true;
            this.timerOnline.Interval = 60000;
            this.timerOnline.Tick += new System.EventHandler(this.timerOnline_Tick);
            // 
            // timerWifi
            // 
            this.timerWifi.Interval = 15000;
            this.timerWifi.Tick += new System.EventHandler(this.timerWifi_Tick);
            // 
            // FrmMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1620, 836);
            this.Controls.Add(this.splitForm);
            this.DoubleBuffered = true;
            this.EnableGlass = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FrmMain";
            this.ShowInTaskbar = false;
            this.Text = "Pridabex.LIMS";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Main_KeyDown);
            this.splitForm.Panel1.ResumeLayout(false);
            this.splitForm.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitForm)).EndInit();
            this.splitForm.ResumeLayout(false);
            this.splitTop.Panel1.ResumeLayout(false);
            this.splitTop.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTop)).EndInit();
            this.splitTop.ResumeLayout(false);
            this.splitBody.Panel1.ResumeLayout(false);
            this.splitBody.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitBody)).EndInit();
            this.splitBody.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.splitApply.Panel1.ResumeLayout(false);
            this.splitApply.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitApply)).EndInit();
            this.splitApply.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.ctxMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
