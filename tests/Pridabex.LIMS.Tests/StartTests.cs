/*
 * Runs the client from its entry point and drives the settings form, FrmLoader. The tests check
 * first-run setup, validation, saving, the tray menu, and what reaches the server, registry and
 * config file. Program.Main is invoked by reflection, and each run of it is ended by a tray exit
 * from a lab.On handler once the expected form opens. Settings tests fill the private boxes, press
 * OK through Lab.Call, then read the saved JSON with a fresh AppConfig.
 */
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Pridabex.Config;
using Pridabex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Pridabex.LIMS.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The first Main runs with no saved settings, so the settings form opens with its tray
        /// icon and is exited through the tray. After SetUp, the second Main opens the lock screen
        /// instead and shows the update notice.
        /// </summary>
        [Fact]
        public void StartOpensSettingsOnFirstRunAndLockScreenWithUpdateNoticeLaterUntilExit()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pridabex.LIMS.json");
            // The config file beside the binaries is kept here and written back in finally, since
            // running Main can change it.
            string shipped = File.ReadAllText(file);
            using (Lab lab = new Lab(data => { data["Version"]["Version"] = "v2.1.0"; data["Version"]["UpdateUrl"] = "download,v2.1.0.zip"; }))
            {
                try
                {
                    bool settingsShown = false, trayIcon = false;
                    lab.On<FrmLoader>(loader =>
                    {
                        settingsShown = loader.Text == "系统配置";
                        trayIcon = Lab.Field<NotifyIcon>(loader, "notifyIcon").Visible;
                        Lab.Call(loader, "tmi_EXIT_Click");
                    });
                    Lab.Call(typeof(FrmLoader).Assembly.GetType("Pridabex.LIMS.Program"), "Main");
                    Assert.True(settingsShown && trayIcon);

                    lab.SetUp();
                    string title = null;
                    lab.On<FrmMain>(main =>
                    {
                        title = Lab.Field<LabelX>(main, "lblTitle").Text;
                        // 退出 in the tray menu of the newest settings form (Mono keeps each ToolStrip made)
                        var strips = Lab.Field<List<WeakReference>>(typeof(ToolStripManager), "toolstrips");
                        strips.Select(s => s.Target as ToolStrip).Last(s => s != null && s.Name == "contextMenuStrip").Items["tmiEXIT"].PerformClick();
                    });
                    bool running = false;
                    // The 5 s timer forces Application.Exit only if the tray exit did not end the
                    // run, so running stays false when the tray exit worked.
                    Timer later = new Timer { Interval = 5000 };
                    later.Tick += (s, e) => { running = true; later.Dispose(); Application.Exit(); };
                    later.Start();
                    Lab.Call(typeof(FrmLoader).Assembly.GetType("Pridabex.LIMS.Program"), "Main");
                    later.Dispose();
                    Assert.False(running);
                    Assert.Equal("实验室仪器运行管理平台", title);
                    // The notice carries the version and the update address, with its comma turned
                    // into a slash.
                    Assert.Contains(lab.Messages, m => m.Contains("v2.1.0") && m.Contains("download/v2.1.0.zip"));
                }
                finally
                {
                    File.WriteAllText(file, shipped);
                }
            }
        }

        [Fact]
        public void SettingsConnectRegisterSaveAndOpenLockScreen()
        {
            using (Lab lab = new Lab())
            {
                string wordpad = Path.Combine(lab.Folder, "wordpad.exe");
                File.WriteAllText(wordpad, "");
                // App Paths entries are registered for WORDPAD, pointing at an empty file, and for
                // EXCEL, as the same path in quotes. The autostart Run value is removed first, so
                // the final assert shows that saving adds it.
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WORDPAD.exe").SetValue("", wordpad);
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\EXCEL.exe").SetValue("", "\"" + wordpad + "\"");
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").DeleteValue("PridabexLimsClient", false);
                bool locked = false;
                lab.On<FrmMain>(main => { locked = true; main.Close(); });
                lab.Unreachable();
                FrmLoader loader = new FrmLoader();
                Lab.Field<TextBoxX>(loader, "txtApi").Text = lab.Url + "/";
                // The first OK only connects to the server at the typed address, trailing slash
                // included, and asks for a device.
                Lab.Call(loader, "btnOk_Click");
                Assert.Contains("连接到服务器成功，请选择绑定仪器！", lab.Messages);
                ComboBoxEx device = Lab.Field<ComboBoxEx>(loader, "cmbYQ");
                device.SelectedValue = Lab.Device2;
                // Device2 is added as an extra binding while Device1 stays the main one. Deleting
                // the second application entry leaves only the WORDPAD one.
                Lab.Call(loader, "btnYqAdd_Click");
                device.SelectedValue = Lab.Device1;
                Lab.Field<ListView>(loader, "lstView").Items[1].Selected = true;
                Lab.Call(loader, "btnDel_Click");
                Lab.Field<TextBoxX>(loader, "txtPwd").Text = " secret1 ";
                Lab.Field<TextBoxX>(loader, "txtPath").Text = Path.Combine(lab.Folder, "data");
                Lab.Call(loader, "btnOk_Click");

                Assert.True(locked);
                AppConfig saved = new AppConfig(Path.Combine(lab.Folder, "Pridabex.LIMS.json"));
                Assert.Equal((string)lab.Clients()[0]["id"], saved.GetSetting("client_id", ""));
                // The saved address no longer has the trailing slash that was typed in.
                Assert.Equal(lab.Url, saved.GetSetting("server_url", ""));
                Assert.Equal(Lab.Device1 + "|" + Lab.Device2, saved.GetSetting("bind_resource", "") + "|" + saved.GetSetting("bind_resources", ""));
                // The password is trimmed of its surrounding spaces and then saved encoded.
                Assert.Equal("secret1".Encode(true), saved.GetSetting("unlock_pwd", ""));
                Assert.True(saved.GetSetting("app_init", false));
                Assert.Equal("写字板=" + wordpad, saved.Applications.Single().Name + "=" + saved.Applications.Single().Value);
                Assert.True(Directory.Exists(Path.Combine(lab.Folder, "data")));
                Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("PridabexLimsClient"));
            }
        }

        /// <summary>
        /// Each OK press fails at the next missing item in turn: no address, then connected but no
        /// device chosen, no device, a password under six characters once trimmed, and a blank
        /// folder. Nothing is registered or written.
        /// </summary>
        [Fact]
        public void SettingsRefuseMissingServerDeviceShortPasswordAndFolder()
        {
            using (Lab lab = new Lab())
            {
                lab.Unreachable();
                FrmLoader loader = new FrmLoader();
                Lab.Call(loader, "btnOk_Click");
                Lab.Field<TextBoxX>(loader, "txtApi").Text = lab.Url;
                Lab.Call(loader, "btnOk_Click");
                Lab.Field<ComboBoxEx>(loader, "cmbYQ").SelectedIndex = -1;
                Lab.Call(loader, "btnOk_Click");
                Lab.Field<ComboBoxEx>(loader, "cmbYQ").SelectedIndex = 0;
                Lab.Field<TextBoxX>(loader, "txtPwd").Text = " 12345 ";
                Lab.Call(loader, "btnOk_Click");
                Lab.Field<TextBoxX>(loader, "txtPwd").Text = "123456";
                Lab.Field<TextBoxX>(loader, "txtPath").Text = " ";
                Lab.Call(loader, "btnOk_Click");

                Assert.Equal(new[] { "请填写服务器地址！", "连接到服务器成功，请选择绑定仪器！", "绑定仪器必须选择分类和仪器！", "超级解锁密码不能少于6位！", "本地存储目录必须设定！" }, lab.Messages);
                Assert.Empty(lab.Clients());
                Assert.False(File.Exists(Path.Combine(lab.Folder, "Pridabex.LIMS.json")));
            }
        }

        /// <summary>
        /// The saved values add a second bound device and two flags. The lock menu item opens two
        /// lock screens, each closed by the handler.
        /// </summary>
        [Fact]
        public void TrayMenuLocksReopensSettingsWithSavedValuesAndExits()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                Global.Config.SetSetting("bind_resources", Lab.Device2);
                Global.Config.SetSetting("lock_all", "false");
                Global.Config.SetSetting("show_browse", "true");
                Global.Config.Save();
                int locks = 0;
                lab.On<FrmMain>(main => { locks++; main.Close(); });
                FrmLoader loader = new FrmLoader();
                Lab.Call(loader, "tmi_LOCK_Click");
                Assert.Equal(2, locks);

                // Reopening the settings fills each checked control from the saved configuration.
                Lab.Call(loader, "tmi_SET_Click");
                Assert.True(loader.Visible);
                Assert.Equal(lab.Url, Lab.Field<TextBoxX>(loader, "txtApi").Text);
                Assert.Equal(Lab.Device1, Lab.Field<ComboBoxEx>(loader, "cmbYQ").SelectedValue);
                Assert.Single(Lab.Field<ListBoxAdv>(loader, "lstYQ").Items);
                Assert.False(Lab.Field<CheckBox>(loader, "chkLock").Checked);
                Assert.True(Lab.Field<CheckBox>(loader, "chkBrowse").Checked);

                // Exiting reports status 0 and setstatus 9 to the server, sets DisableTaskMgr back
                // to 0 and disposes the form. DoEvents lets queued work finish before the asserts.
                Lab.Call(loader, "tmi_EXIT_Click");
                Application.DoEvents();
                JObject client = (JObject)lab.Clients()[0];
                Assert.Equal("0,9", client["status"] + "," + client["setstatus"]);
                Assert.Equal(0, Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System").GetValue("DisableTaskMgr"));
                Assert.True(loader.IsDisposed);
            }
        }

        /// <summary>
        /// Saving the settings again with the password box as loaded leaves the admin password
        /// still accepted by FrmPwd.
        /// </summary>
        [Fact]
        public void AdminPasswordStillUnlocksAfterTheSettingsAreSavedAgain()
        {
            using (Lab lab = new Lab())
            {
                lab.SetUp();
                lab.On<FrmMain>(main => main.Close());
                FrmLoader loader = new FrmLoader();
                Lab.Call(loader, "tmi_SET_Click");
                Lab.Call(loader, "btnOk_Click");

                FrmPwd pwd = new FrmPwd();
                pwd.Show();
                Lab.Field<TextBoxX>(pwd, "txtPwd").Text = Lab.AdminPwd;
                Lab.Call(pwd, "btnOk_Click");
                Assert.Equal(DialogResult.OK, pwd.DialogResult);
            }
        }
    }
}
