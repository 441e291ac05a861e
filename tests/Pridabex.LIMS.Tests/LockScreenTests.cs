/*
 * Drives the lock screen (FrmMain) and its dialogs through a Lab fixture that supplies a folder, a
 * configuration and a local server. The tests then check labels, lists, session state, server
 * records and registry values. Where the client must be configured, a test calls SetUp first.
 * Tests reach private controls and handlers by name through Lab.Field and Lab.Call instead of
 * clicking them. State lives in the static Global.Config and Global.Session, which the forms and
 * the tests both read and write. Lab.Pump gives queued UI work time to run, and Lab.Until waits
 * for a condition and reports whether it came true.
 */
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Pridabex.Config;
using Pridabex.LIMS.Api;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Pridabex.LIMS.Tests
{
    public class LockScreenTests
    {
        /// <summary>
        /// The title, publish date and one application are set before the lock screen opens. The
        /// clock tick, one heartbeat and the Wi-Fi scan are then run by hand instead of waiting for
        /// their timers, so every panel is filled when the asserts read it.
        /// </summary>
        [Fact]
        public void LockScreenShowsTitleVersionClockReservationsAppsStatusAndWifi()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                Global.Config.SetSetting("app_title", "仪器运行管理平台");
                Global.Config.SetSetting("app_pubdate", "20261201");
                Global.Config.Applications.Add(new NameValueConfigData { Name = "记事本", Value = Path.Combine(lab.Folder, "Pridabex.LIMS.json") });
                FrmMain main = lab.OpenLockScreen();
                Lab.Call(main, "timer_Tick");
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Lab.Call(main, "LoadWifis");
                Lab.Pump(200);
                // Alt+F4 goes straight to the key handler, which has to mark it handled so the key
                // cannot close the window.
                KeyEventArgs altF4 = new KeyEventArgs(Keys.Alt | Keys.F4);
                Lab.Call(main, "Main_KeyDown", main, altF4);

                Assert.Equal("仪器运行管理平台", Lab.Field<LabelX>(main, "lblTitle").Text);
                // The version label puts the configured publish date on a second line under the
                // version.
                Assert.Equal("Verv2.0.0\n20261201", Lab.Field<LabelX>(main, "lblVer").Text);
                // Only the date part is compared, since the time after the newline can move on
                // between the tick and the assert.
                Assert.StartsWith(DateTime.Now.ToString("yy-MM-dd\n"), Lab.Field<LabelX>(main, "lblTime").Text);
                // The fixture's server holds one reservation for today, and its user name fills
                // the fourth column of the reservation list.
                Assert.Equal("当日预约日历（共 1 项）", Lab.Field<Label>(main, "lblApply").Text);
                Assert.Equal("张三", Lab.Field<ListViewEx>(main, "lstApply").Items[0].SubItems[3].Text);
                Assert.Equal("记事本", Lab.Field<ListView>(main, "lstView").Items[0].Text);
                Assert.Equal("服务器连接正常!", Lab.Field<Label>(main, "lblTip").Text);
                Assert.Equal("请刷卡或登入解锁机器进行实验！", Lab.Field<Label>(main, "lblInfo").Text);
                // Both network names come from the Wi-Fi scan run above, in this order.
                Assert.Equal(new[] { "Lab-WiFi", "Lab-Guest" }, Lab.Field<ComboBoxEx>(main, "cmbWifi").Items.Cast<object>().Select(i => i.ToString()));
                Assert.True(altF4.Handled);
                // While locked, the client writes NoWinKeys = 1 under the current user's Explorer
                // policies key, and the assert reads it back.
                Assert.Equal(1, Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer").GetValue("NoWinKeys"));
            }
        }

        /// <summary>
        /// Once the server queues SetUnlock, the next heartbeat turns the session into admin mode
        /// and the info label says so.
        /// </summary>
        [Fact]
        public void HeartbeatUnlocksOnTheServersCommand()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.OpenLockScreen();
                lab.Command("SetUnlock");
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Lab.Pump(200);
                Assert.True(Global.Session.IsAdmin);
                Assert.StartsWith("管理员模式", Lab.Field<Label>(main, "lblInfo").Text);

                // Two more heartbeats are sent, after which the server's entry for this client is
                // expected to show setstatus 2.
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Assert.Equal(2, (int)lab.Clients()[0]["setstatus"]);
            }
        }

        /// <summary>
        /// A form that was shown and closed still owns a heartbeat timer. Forcing that timer to
        /// fire before the live screen's heartbeat checks that the closed form does not take the
        /// queued SetUnlock, which would leave nothing for the open lock screen.
        /// </summary>
        [Fact]
        public void AClosedLockScreenNoLongerTakesTheServersCommands()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain closed = new FrmMain();
                closed.Show();
                closed.Close();
                FrmMain main = lab.OpenLockScreen();
                lab.Command("SetUnlock");
                try
                {
                    // the closed one's heartbeat comes due first
                    Lab.Field<System.Threading.Timer>(closed, "onlineTimer").Change(0, System.Threading.Timeout.Infinite);
                    Lab.Pump(500);
                }
                catch (ObjectDisposedException)
                {
                }
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Lab.Pump(200);
                // Admin mode on the open screen shows that the command was still waiting for it.
                Assert.StartsWith("管理员模式", Lab.Field<Label>(main, "lblInfo").Text);
            }
        }

        /// <summary>
        /// The test counts five-minute warnings. One comes from the lock screen that
        /// StartExperiment opens, and any further warning would show that the closed form's clock
        /// still ran.
        /// </summary>
        [Fact]
        public void AClosedLockScreenNoLongerWarnsTheNextUser()
        {
            using (Lab lab = new Lab())
            using (FrmMain closed = new FrmMain())
            using (Timer keep = new Timer { Interval = 100 })
            {
                lab.SetUp();
                // closed from its modal loop, as 退出 and 解锁 close it
                closed.Shown += (s, e) => closed.BeginInvoke(new Action(closed.Close));
                closed.ShowDialog();
                lab.StartExperiment("计时");
                // five minutes left until 1.5 s after the first box, so that every clock still ticking shows it;
                // the boxes are closed here after 2.5 s
                lab.Answer = DialogResult.None;
                Stopwatch shown = new Stopwatch();
                keep.Tick += (s, e) =>
                {
                    // While the stopwatch reads under 1500 ms, which includes the time before it
                    // starts, the end is set 300.5 s from now. After that it is set 290 s from
                    // now.
                    Global.Session.User.EdTime = DateTime.Now.AddSeconds(shown.ElapsedMilliseconds < 1500 ? 300.5 : 290);
                    if (lab.Messages.Contains("请在5分钟内完成实验！"))
                    {
                        shown.Start();
                    }
                    if (shown.ElapsedMilliseconds > 2500)
                    {
                        keep.Stop();
                        // Setting DialogResult on a modal box ends its dialog loop, so every box
                        // still shown is closed here.
                        Lab.MessageBoxes().ForEach(f => f.DialogResult = DialogResult.OK);
                    }
                };
                keep.Start();
                // Waits until the timer has stopped itself and no message box is left open.
                Assert.True(Lab.Until(() => !keep.Enabled && !Lab.MessageBoxes().Any()));
                // Exactly one warning means the closed form raised none of its own.
                Assert.Single(lab.Messages, "请在5分钟内完成实验！");
            }
        }

        /// <summary>
        /// The saved client id is one the server does not know, so the heartbeat has to register
        /// the client afresh.
        /// </summary>
        [Fact]
        public void HeartbeatOfAnUnknownClientRegistersAgainAndSavesTheNewId()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                Global.Config.SetSetting("client_id", "forgotten");
                FrmMain main = lab.OpenLockScreen();
                Lab.Call(main, "OnlineTimerCallback", (object)null);

                string id = (string)lab.Clients()[0]["id"];
                // The new id is read back from the config file on disk rather than from
                // Global.Config, which shows it was saved.
                Assert.Equal(id, new AppConfig(Path.Combine(lab.Folder, "Pridabex.LIMS.json")).GetSetting("client_id", ""));
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                // A second heartbeat under the new id is accepted, and the server marks the client
                // with status 1.
                Assert.Equal(1, (int)lab.Clients()[0]["status"]);
            }
        }

        /// <summary>
        /// After the server sends CloseWindows, each heartbeat lowers the countdown in the tip
        /// label by ten seconds: 30, then 20, then 10.
        /// </summary>
        [Fact]
        public void HeartbeatShutsDownAfterTheCountdownOnTheServersCommand()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.OpenLockScreen();
                lab.Command("CloseWindows");
                Label tip = Lab.Field<Label>(main, "lblTip");
                foreach (string seconds in new[] { "30", "20", "10" })
                {
                    Lab.Call(main, "OnlineTimerCallback", (object)null);
                    Lab.Pump(100);
                    Assert.Equal("接收到服务端关机指令!\n将在" + seconds + "秒后关闭Windows!", tip.Text);
                }
                // When the countdown runs out, the client issues shutdown -s -t 5, which appears
                // in the fixture's ShutdownLog.
                Assert.True(Lab.Until(() => lab.ShutdownLog.Contains("shutdown -s -t 5")));
            }
        }

        /// <summary>
        /// With the server unreachable, the heartbeat fails and the tip turns red. The Wi-Fi picker
        /// and its timer are enabled so the machine can join a network.
        /// </summary>
        [Fact]
        public void LockScreenOpensWithoutTheServerShowsRedEnablesWifiAndGreenOnceItAnswers()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                lab.Unreachable();
                FrmMain main = lab.OpenLockScreen();
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Lab.Pump(200);

                Assert.Equal("服务器连接失败!", Lab.Field<Label>(main, "lblTip").Text);
                Assert.Equal(Color.Red, Lab.Field<Label>(main, "lblTip").ForeColor);
                Assert.True(Lab.Field<ComboBoxEx>(main, "cmbWifi").Enabled && Lab.Field<Timer>(main, "timerWifi").Enabled);

                // Pointing Webapi back at the fixture's server makes the next heartbeat succeed.
                // The tip returns to the normal message and the Wi-Fi picker is disabled again.
                Webapi.InitWebApi(lab.Url);
                Lab.Call(main, "OnlineTimerCallback", (object)null);
                Lab.Pump(200);
                Assert.Equal("服务器连接正常!", Lab.Field<Label>(main, "lblTip").Text);
                Assert.False(Lab.Field<ComboBoxEx>(main, "cmbWifi").Enabled);
            }
        }

        /// <summary>
        /// The first swipe names the experiment while the API points at a missing path, so no
        /// record is saved and the user stays logged out. The second swipe, with the name given
        /// through lab.NameExperiment, starts the experiment.
        /// </summary>
        [Fact]
        public void CardSwipeStartsTheExperimentOfAUserWithAReservation()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.OpenLockScreen();
                // the server does not save the record: nobody is logged in
                lab.On<FrmName>(form =>
                {
                    // Webapi points at a path that does not exist only while OK is pressed, and is
                    // restored right after.
                    Webapi.InitWebApi(lab.Url + "/gone");
                    Lab.Field<TextBox>(form, "txtName").Text = "光谱测定";
                    Lab.Call(form, "btnOk_Click");
                    Webapi.InitWebApi(lab.Url);
                });
                Lab.Swipe(main, "1234567890");
                Assert.False(Global.Session.Logined);
                lab.NameExperiment("光谱测定");
                Lab.Swipe(main, "1234567890");

                Assert.True(Global.Session.Working);
                Assert.Equal("光谱测定", Global.Session.Record.Name);
                // The work folder is data, then the user's login, then today's date as yyyyMMdd
                // joined to the experiment name by an underscore. It becomes the process's current
                // directory.
                string folder = Path.Combine(lab.Folder, "data", "zhangsan", DateTime.Now.ToString("yyyyMMdd_") + "光谱测定");
                Assert.Equal(folder, Directory.GetCurrentDirectory());
                // In the local tree the current work folder is drawn in red.
                Assert.Equal(Color.Red, Lab.Field<TreeView>(main, "treeLocal").Nodes[0].Nodes.Find(Path.GetFileName(folder), false)[0].ForeColor);
                // The server tree's first record node is named after the new record's id.
                Assert.Equal(Global.Session.Record.Id, Lab.Field<TreeView>(main, "treeNet").Nodes[0].Nodes[0].Name);
                Assert.Equal("Hi，张三", Lab.Field<Label>(main, "lblUser").Text);
            }
        }

        /// <summary>
        /// Nine digits, and ten characters containing a letter, are both dropped without logging
        /// anyone in. Ten digits typed on the numeric keypad, counted from Keys.NumPad0, log in the
        /// admin's card.
        /// </summary>
        [Fact]
        public void CardReaderTakesTenDigitsFromEitherRowOfKeysAndDropsOtherInput()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.OpenLockScreen();
                Lab.Swipe(main, "000000001");
                Lab.Swipe(main, "00000X0001");
                Assert.False(Global.Session.Logined);
                Lab.Swipe(main, "0000000001", Keys.NumPad0);
                Assert.True(Global.Session.IsAdmin);
            }
        }

        /// <summary>
        /// Logging in through FrmLogin, naming the experiment and then calling btnUpload_Click
        /// leaves a working session for user 101.
        /// </summary>
        [Fact]
        public void LoginWithNameAndPasswordStartsTheExperiment()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.OpenLockScreen();
                lab.On<FrmLogin>(login =>
                {
                    Lab.Field<TextBox>(login, "txtUid").Text = "zhangsan";
                    Lab.Field<TextBox>(login, "txtPwd").Text = "123456";
                    Lab.Call(login, "btnOk_Click");
                });
                lab.NameExperiment("色谱分析");
                Lab.Call(main, "btnUpload_Click");

                Assert.True(Global.Session.Working);
                Assert.Equal("101", Global.Session.User.Id);
                Assert.Equal("色谱分析", Global.Session.Record.Name);
            }
        }

        /// <summary>
        /// This test runs without SetUp. FrmLogin shows its browse button when show_browse is true,
        /// and the two OK presses give the empty-field message and then the wrong-password message.
        /// </summary>
        [Fact]
        public void LoginRefusesEmptyFieldsAndShowsTheServersErrorForAWrongPassword()
        {
            using (Lab lab = new Lab())
            {
                Global.Config.SetSetting("show_browse", "true");
                FrmLogin login = new FrmLogin();
                login.Show();
                Lab.Call(login, "btnOk_Click");
                Lab.Field<TextBox>(login, "txtUid").Text = "zhangsan";
                Lab.Field<TextBox>(login, "txtPwd").Text = "654321";
                Lab.Call(login, "btnOk_Click");

                Assert.Equal(new[] { "用户名和密码不能为空！", "用户名或密码错误！" }, lab.Messages);
                Assert.Null(login.User);
                Assert.True(Lab.Field<Button>(login, "btnBrowse").Visible);
                // Webapi.Login reports the server's 400 status and error text in its result
                // instead of throwing.
                ApiResult<Models.User> result = Webapi.Login("zhangsan", "654321");
                Assert.Equal("400 用户名或密码错误！", result.Status + " " + result.Error);
                Assert.False(result.Success);

                // a gateway in front of the server answers with an error page of its own
                HttpListener gateway = new HttpListener();
                string url = "http://127.0.0.1:" + Lab.FreePort();
                gateway.Prefixes.Add(url + "/");
                gateway.Start();
                // The gateway answers only the first request, with status 502 and an HTML body
                // that is not the API's JSON. Login still returns a result whose Status is 502.
                gateway.BeginGetContext(r =>
                {
                    HttpListenerResponse answer = gateway.EndGetContext(r).Response;
                    answer.StatusCode = 502;
                    answer.Close(Encoding.UTF8.GetBytes("<html>Bad Gateway</html>"), false);
                }, null);
                Webapi.InitWebApi(url);
                Assert.Equal(502, Webapi.Login("zhangsan", "123456").Status);
                gateway.Close();
            }
        }

        /// <summary>
        /// Starts a timed experiment whose warnings nobody answers. It checks that the boxes close
        /// on their own, that the tip counts down, and that the user is logged out once the end is
        /// ten minutes past.
        /// </summary>
        [Fact]
        public void CountdownWarningsCloseByThemselvesAndTheUserIsLoggedOutTenMinutesAfterTheEnd()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.StartExperiment("计时");
                string record = Global.Session.Record.Id;
                Label tip = Lab.Field<Label>(main, "lblTip");
                // nobody answers the boxes; one still open after 20 s is closed here and fails the test
                lab.Answer = DialogResult.None;
                bool stuck = false;
                Timer late = new Timer { Interval = 20000 };
                late.Tick += (s, e) =>
                {
                    stuck = true;
                    Lab.MessageBoxes().ForEach(f => f.Close());
                };
                late.Start();
                // five minutes left when the clock ticks next
                Assert.True(Lab.Until(() =>
                {
                    if (!lab.Messages.Contains("请在5分钟内完成实验！"))
                    {
                        // The end is reset on each poll until the warning has been shown, so
                        // whichever tick comes next sees just over five minutes left.
                        Global.Session.User.EdTime = DateTime.Now.AddSeconds(300.5);
                    }
                    return lab.Messages.Contains("请在5分钟内完成实验！");
                }));
                // Matching 00 : 04 : 5 accepts any remaining time from 4:50 to 4:59, so the assert
                // does not depend on exactly when the clock ticks.
                Assert.True(Lab.Until(() => tip.Text.Contains("剩余时间：00 : 04 : 5")));

                // Moving the end ten minutes into the past triggers the automatic logout.
                Global.Session.User.EdTime = DateTime.Now.AddMinutes(-10);
                Assert.True(Lab.Until(() => !Global.Session.Logined));
                late.Dispose();
                Assert.False(stuck);
                Assert.Contains("实验结束10分钟未退出，已自动退出!", lab.Messages);
                Assert.Equal(0, Webapi.EndRecord(record));
            }
        }

        /// <summary>
        /// With an empty work folder, upload only gives the no-files message. The CSV files are
        /// written by relative path, so they land in the current directory, which starting the
        /// experiment set to the work folder.
        /// </summary>
        [Fact]
        public void UploadSendsTheWorkFolderAndReplacesThePreviousArchive()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.StartExperiment("上传");
                Lab.Call(main, "btnUpload_Click");
                Assert.Equal("未产生任何文件，无需上传档案！", lab.Messages.Single());

                File.WriteAllText("a.csv", "1,2");
                Lab.Call(main, "btnUpload_Click");
                string first = Global.Session.Record.Attach;
                File.WriteAllText("b.csv", "3,4");
                Lab.Call(main, "btnUpload_Click");
                string second = Global.Session.Record.Attach;

                // The fixture's server keeps uploads under lims-server-<port> in the temp folder.
                // The first archive must be gone and the second must hold both files.
                string files = Path.Combine(Path.GetTempPath(), "lims-server-" + new Uri(lab.Url).Port);
                Assert.False(File.Exists(Path.Combine(files, first)));
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(files, second)))
                {
                    Assert.Equal(new[] { "a.csv", "b.csv" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                }
                // The server row and the single attachment node in the tree both point at the
                // second archive.
                Assert.Equal(second, (string)Webapi.GetRecords("S2026001", Lab.Device1)["rows"][0]["attach"]);
                Assert.Equal(second, Lab.Field<TreeView>(main, "treeNet").Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single().Name);
            }
        }

        [Fact]
        public void AppsStartInTheWorkFolderSwitchMinimizesAndShutdownAsksFirst()
        {
            using (Lab lab = new Lab())
            {
                // The script writes its working directory to app.sh.out and is made executable, so
                // launching it from the list shows which folder applications start in.
                string app = Path.Combine(lab.Folder, "app.sh");
                File.WriteAllText(app, "#!/bin/sh\npwd > \"" + app + ".out\"\n");
                System.Diagnostics.Process.Start("chmod", "+x " + app).WaitForExit();
                lab.SetUp();
                Global.Config.Applications.Add(new NameValueConfigData { Name = "脚本", Value = app });
                FrmMain main = lab.StartExperiment("应用");
                ListView apps = Lab.Field<ListView>(main, "lstView");
                apps.Items[0].Selected = true;
                Lab.Call(main, "lstView_MouseDoubleClick", apps, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                Assert.True(Lab.Until(() => File.Exists(app + ".out")));
                Assert.Equal(Directory.GetCurrentDirectory(), File.ReadAllText(app + ".out").Trim());
                // While a user is logged in, the switch button minimizes the lock screen.
                Lab.Call(main, "btnSwitch_Click");
                // the state asked for: with no window manager under Xvfb nothing minimizes a window
                Assert.Equal(FormWindowState.Minimized, Lab.Field<FormWindowState>(main, "window_state"));

                // With nobody logged in, the switch button asks before shutting down. Cancel
                // leaves ShutdownLog empty, OK issues shutdown -s -t 0, and the question is asked
                // both times.
                Global.Session.Logout();
                lab.Answer = DialogResult.Cancel;
                Lab.Call(main, "btnSwitch_Click");
                Assert.Equal("", lab.ShutdownLog);
                lab.Answer = DialogResult.OK;
                Lab.Call(main, "btnSwitch_Click");
                Assert.True(Lab.Until(() => lab.ShutdownLog.Contains("shutdown -s -t 0")));
                Assert.Equal(new[] { "确认所有数据已保存，立即关机？", "确认所有数据已保存，立即关机？" }, lab.Messages);
            }
        }

        /// <summary>
        /// A user's exit ends their record and shows the exited message. After the admin card is
        /// swiped, exit hides the lock screen and logs the admin out as well.
        /// </summary>
        [Fact]
        public void LeaveEndsTheUsersRecordAndTheAdminLeavesTheLockScreen()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.StartExperiment("退出");
                string record = Global.Session.Record.Id;
                Lab.Call(main, "btnExit_Click");
                Assert.False(Global.Session.Logined);
                Assert.Equal("实验已退出！", Lab.Field<Label>(main, "lblTip").Text);
                Assert.Equal(0, Webapi.EndRecord(record));

                Lab.Swipe(main, "0000000001");
                Lab.Call(main, "btnExit_Click");
                Assert.False(main.Visible);
                Assert.False(Global.Session.Logined);
            }
        }

        /// <summary>
        /// A wrong password gives one error. The correct one with a space on each side is accepted,
        /// so the input is trimmed before the check, and the lock screen is then hidden.
        /// </summary>
        [Fact]
        public void UnlockNeedsTheAdminPassword()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                FrmMain main = lab.OpenLockScreen();
                lab.On<FrmPwd>(form =>
                {
                    Lab.Field<TextBox>(form, "txtPwd").Text = "admin999";
                    Lab.Call(form, "btnOk_Click");
                    Lab.Field<TextBox>(form, "txtPwd").Text = " " + Lab.AdminPwd + " ";
                    Lab.Call(form, "btnOk_Click");
                });
                Lab.Call(main, "btnExit_Click");

                Assert.Equal("超级解锁密码错误！", lab.Messages.Single());
                Assert.False(main.Visible);
            }
        }

        [Fact]
        public void DeleteRemovesLocalEntriesServerRecordsAndAttachments()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                // Answering Yes confirms every delete question that follows.
                lab.Answer = DialogResult.Yes;
                Directory.CreateDirectory(Path.Combine(lab.Folder, "data", "zhangsan", "20261101_旧实验"));
                FrmMain main = lab.StartExperiment("删除");
                File.WriteAllText("a.csv", "1,2");
                Lab.Call(main, "btnUpload_Click");
                // An older record is posted, and the current record gets a second attachment,
                // records/b.zip, appended after its own with a comma. LoadRecords then rebuilds
                // the trees.
                Webapi.PostRecord("101", "S2026001", "", Lab.Device1, "9001", "旧档案");
                Webapi.PutRecord(Global.Session.Record.Id, Global.Session.Record.Attach + ",records/b.zip");
                Lab.Call(main, "LoadRecords");

                TreeView local = Lab.Field<TreeView>(main, "treeLocal");
                // a right-click gives the tree the focus; the question takes it away
                local.Focus();
                local.SelectedNode = local.Nodes[0].Nodes.Find("20261101_旧实验", false)[0];
                Lab.Call(main, "mnuDelete_Click");
                // Deleting the selected local entry removes the folder from disk.
                Assert.False(Directory.Exists(Path.Combine(lab.Folder, "data", "zhangsan", "20261101_旧实验")));

                TreeView net = Lab.Field<TreeView>(main, "treeNet");
                net.Focus();
                // The current record's first attachment is deleted, then the older record as a
                // whole. Only the record holding records/b.zip remains, with that single
                // attachment.
                net.SelectedNode = net.Nodes[0].Nodes.Find(Global.Session.Record.Id, false)[0].Nodes[0];
                Lab.Call(main, "mnuDelete_Click");
                net.SelectedNode = net.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text.EndsWith("旧档案"));
                Lab.Call(main, "mnuDelete_Click");

                JArray rows = (JArray)Webapi.GetRecords("S2026001", Lab.Device1)["rows"];
                Assert.Equal("records/b.zip", (string)rows.Single()["attach"]);
                Assert.Equal("records/b.zip", net.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single().Name);
            }
        }
    }
}
