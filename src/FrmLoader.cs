/*
 * Configuration and tray form for the client. At construction it reads settings from
 * Global.Config. With app_init set, it opens the lock screen directly; otherwise it loads
 * categories, the app list and stored values, and shows itself. btnOk works in two stages: a press
 * with no category list only connects and loads categories, and a later press validates the form,
 * registers the client through Webapi.PostClient, saves everything, writes autorun, hides and
 * opens the lock screen. The tray icon's menu and double-click lead back to this form or the lock
 * screen, and isClosing separates a real exit from the hide-on-close path.
 */
using DevComponents.DotNetBar;
using Pridabex.Config;
using Pridabex.Desktop;
using Pridabex.Desktop.Icons;
using Pridabex.LIMS.Api;
using Pridabex.LIMS.Models;
using Pridabex.LIMS.Properties;
using Pridabex.Util;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class FrmLoader : Office2007Form
    {
        private IContainer components;
        /// <summary>
        /// Attached to lstView the first time LoadDefaultApps runs; IconManager puts each file icon
        /// into both lists.
        /// </summary>
        private ImageList smallList = new ImageList();
        private ImageList largeList = new ImageList();
        /// <summary>
        /// Created in LoadDefaultApps, which InitAndShow runs before the form is first shown, so
        /// AddItem can use it from btnAdd_Click.
        /// </summary>
        private IconManager iconManager;
        /// <summary>
        /// Set only by tmi_EXIT_Click. When true, FormClosing lets the close proceed, and
        /// tmi_LOCK_Click exits once the lock screen returns.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// Read from "app_init" and set after a successful save. It decides between lock screen and
        /// config form at start and on double-click, and between hiding and exiting on close.
        /// </summary>
        private bool appInit;
        private AppConfig cfg;
        /// <summary>
        /// Sent to Webapi.PostClient; "v2.0.0" is used when no setting exists.
        /// </summary>
        private string appVersion = "";
        /// <summary>
        /// Sent to PostClient and then replaced by the "name" the server returns.
        /// </summary>
        private string clientName = "";
        /// <summary>
        /// Taken from the server's "id" reply and passed to PostOnline on exit.
        /// </summary>
        private string clientId = "";
        /// <summary>
        /// Non-null only while the lock screen is open, which keeps a second one from being opened.
        /// </summary>
        private Form mainForm;
        /// <summary>
        /// Turns true only after InitDevices, LoadDefaultApps and InitSetting all finish, so a
        /// failed load is redone on the next InitAndShow.
        /// </summary>
        private bool init;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem tmiLOCK;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem tmiSET;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem tmiEXIT;
        private DevComponents.DotNetBar.Controls.GroupPanel groupBox1;
        private LabelX label2;
        private LabelX label1;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbYQ;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbFL;
        private DevComponents.DotNetBar.Controls.GroupPanel groupBox2;
        private ButtonX btnOk;
        private DevComponents.DotNetBar.Controls.TextBoxX txtPwd;
        private LabelX label4;
        private LabelX label3;
        private DevComponents.DotNetBar.Controls.GroupPanel groupBox3;
        private ListView lstView;
        private ButtonX btnAdd;
        private ButtonX btnDel;
        private DevComponents.DotNetBar.Controls.TextBoxX txtPath;
        private LabelX label5;
        private ButtonX btnSel;
        private DevComponents.DotNetBar.Controls.TextBoxX txtApi;
        private ListBoxAdv lstYQ;
        private ButtonX btnYqRemove;
        private ButtonX btnYqAdd;
        private LabelX labelX1;
        private CheckBox chkLock;
        private CheckBox chkBrowse;

        public FrmLoader()
        {
            this.InitializeComponent();
            this.cfg = Global.Config;
            this.appInit = this.cfg.GetSetting("app_init", false);
            this.appVersion = this.cfg.GetSetting("app_version", "v2.0.0");
            this.clientName = this.cfg.GetSetting("client_name", "");
            this.clientId = this.cfg.GetSetting("client_id", "");
            // Both branches can block here: tmi_LOCK_Click uses ShowDialog, so the constructor
            // does not return until the lock screen closes.
            if (this.appInit)
            {
                this.tmi_LOCK_Click(null, null);
            }
            else
            {
                this.InitAndShow();
            }
        }

        private ListViewItem AddItem(string path)
        {
            // The item text is the bare file name (C:\Tools\run.lnk gives "run.lnk") and Tag holds
            // the full path that btnOk_Click saves as the application's Value.
            return new ListViewItem(Path.GetFileName(path), this.iconManager.AddFileIcon(path)) { Tag = path };
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.CheckFileExists = true;
                // With link dereferencing off, a chosen .lnk is stored as the shortcut file
                // itself, not its target.
                dialog.DereferenceLinks = false;
                dialog.Filter = "应用程序（*.exe,*.lnk）|*.exe;*.lnk|全部文件（*.*）|*.*";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.lstView.Items.Add(this.AddItem(dialog.FileName));
                }
            }
            catch (Exception exception)
            {
                MsgHelper.ShowError(exception.GetMessage());
            }
        }

        private void btnDel_Click(object sender, EventArgs e)
        {
            // Only the first selected item is removed.
            if (this.lstView.SelectedItems.Count > 0)
            {
                this.lstView.SelectedItems[0].Remove();
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                string serverUrl = this.txtApi.Text.Trim().TrimEnd('/');
                if (!serverUrl.HasValue())
                {
                    MsgHelper.ShowError("请填写服务器地址！");
                }
                else if (this.cmbFL.DataSource == null)
                {
                    Webapi.InitWebApi(serverUrl);
                    this.InitDevices();
                    if (this.cmbFL.DataSource == null)
                    {
                        MsgHelper.ShowError("未连接到服务器，请检查服务地址或网络后重试！");
                    }
                    else
                    {
                        MsgHelper.ShowInfo("连接到服务器成功，请选择绑定仪器！", 0);
                    }
                }
                else if ((this.cmbFL.SelectedValue == null) || (this.cmbYQ.SelectedValue == null))
                {
                    MsgHelper.ShowError("绑定仪器必须选择分类和仪器！");
                }
                else if (this.txtPwd.Text.Trim().Length < 6)
                {
                    // Length is counted after trimming, so " abc12 " counts 5 and is rejected.
                    MsgHelper.ShowError("超级解锁密码不能少于6位！");
                }
                else if (this.txtPath.Text.Trim().Length <= 0)
                {
                    MsgHelper.ShowError("本地存储目录必须设定！");
                }
                else
                {
                    DirectoryInfo info = new DirectoryInfo(this.txtPath.Text.Trim());
                    if (!info.Exists)
                    {
                        info.Create();
                    }
                    // The list is rebuilt in display order. Because lstView allows label editing,
                    // a renamed item saves its new text as Name.
                    this.cfg.Applications.Clear();
                    foreach (ListViewItem curr in this.lstView.Items)
                    {
                        NameValueConfigData data = new NameValueConfigData();
                        data.Name = curr.Text;
                        data.Value = curr.Tag.ToString();
                        this.cfg.Applications.Add(data);
                    }
                    string category = this.cmbFL.SelectedValue.ToString();
                    string device = this.cmbYQ.SelectedValue.ToString();
                    // Values are joined with commas, so extra items with values 12 and 15 give
                    // "12,15". InitSetting splits this string back.
                    string resources = this.lstYQ.Items.Join<object>(item => ((ListItem)item).Value, ",");
                    string ipaddr = NetHelper.GetIpAddr();
                    // Registration happens before any setting is written. If it throws, the catch
                    // shows the error and nothing is saved, though cfg.Applications already holds
                    // the rebuilt list in memory.
                    JObject jObject = Webapi.PostClient(device, this.clientName, this.appVersion, ipaddr);
                    // Missing fields in the reply become "".
                    this.clientName = jObject.GetValue<string>("name", "");
                    this.clientId = jObject.GetValue<string>("id", "");
                    this.cfg.SetSetting("client_name", this.clientName);
                    this.cfg.SetSetting("client_id", this.clientId);
                    this.cfg.SetSetting("client_ipaddr", ipaddr);
                    this.cfg.SetSetting("bind_category", category);
                    this.cfg.SetSetting("bind_resource", device);
                    this.cfg.SetSetting("bind_resources", resources);
                    this.cfg.SetSetting("server_url", this.txtApi.Text.Trim().TrimEnd('/'));
                    // InitSetting puts the stored, already encoded password into the box; it is kept as it is.
                    string pwd = this.txtPwd.Text.Trim();
                    this.cfg.SetSetting("unlock_pwd", pwd == this.cfg.GetSetting("unlock_pwd", "") ? pwd : pwd.Encode(true));
                    this.cfg.SetSetting("data_path", this.txtPath.Text.Trim());
                    this.cfg.SetSetting("lock_all", this.chkLock.Checked ? "true" : "false");
                    this.cfg.SetSetting("show_browse", this.chkBrowse.Checked ? "true" : "false");
                    // Once saved, the next start skips this form and goes straight to the lock
                    // screen.
                    this.cfg.SetSetting("app_init", "true");
                    this.cfg.Save();
                    this.SetAutoRun();
                    this.appInit = true;
                    // The form is hidden first. The lock screen is modal, so this handler does not
                    // return until it closes.
                    base.Hide();
                    this.tmi_LOCK_Click(null, null);
                }
            }
            catch (Exception exception)
            {
                MsgHelper.ShowError(exception.GetMessage());
            }
        }

        private void btnSel_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // txtPath is read-only, so this dialog is the only way the user changes the path.
            dialog.SelectedPath = this.txtPath.Text.Trim();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.txtPath.Text = dialog.SelectedPath;
            }
        }

        private void btnYqAdd_Click(object sender, EventArgs e)
        {
            if (this.cmbYQ.SelectedItem != null)
            {
                // The added object is the ListItem from cmbYQ's data source, whose Value
                // btnOk_Click later joins.
                this.lstYQ.Items.Add(this.cmbYQ.SelectedItem);
            }
        }

        private void btnYqRemove_Click(object sender, EventArgs e)
        {
            if (this.lstYQ.SelectedItem != null)
            {
                this.lstYQ.Items.Remove(this.lstYQ.SelectedItem);
            }
        }

        private void cmbFL_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If loading devices fails, the device list is emptied, so that no device of another category is kept.
            object selectedValue = this.cmbFL.SelectedValue;
            // A null or empty category value leaves cmbYQ's list as it is.
            if (selectedValue != null && selectedValue.ToString().HasValue())
            {
                try
                {
                    this.cmbYQ.DataSource = Webapi.GetDevices(selectedValue.ToString());
                }
                catch
                {
                    this.cmbYQ.DataSource = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void frmLoader_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Without isClosing, closing the config form either ends the app (not yet set up) or,
            // once set up, is cancelled and only hides the form so the tray icon stays.
            if (!this.isClosing)
            {
                if (!this.appInit)
                {
                    Application.Exit();
                }
                else
                {
                    e.Cancel = true;
                    base.Hide();
                }
            }
        }

        /// <summary>
        /// Retrying calls this method again. init stays false until all three loads succeed, so
        /// every retry repeats them.
        /// </summary>
        private void InitAndShow()
        {
            try
            {
                if (!this.init)
                {
                    this.InitDevices();
                    this.LoadDefaultApps();
                    this.InitSetting();
                    this.init = true;
                }
                base.Show();
            }
            catch
            {
                // InitDevices swallows its own errors, so exceptions reaching here come from
                // LoadDefaultApps or InitSetting.
                if (MsgHelper.ShowRetry("未连接到服务器，请检查网络后重试！") == DialogResult.Retry)
                {
                    this.InitAndShow();
                }
                else
                {
                    // Close goes through frmLoader_FormClosing, which calls Application.Exit while
                    // appInit is false.
                    base.Close();
                }
            }
        }

        private void InitDevices()
        {
            // Display and value members are set before any DataSource, so items show Text and
            // SelectedValue yields Value, which btnOk_Click stores.
            this.cmbFL.DisplayMember = "Text";
            this.cmbFL.ValueMember = "Value";
            this.cmbYQ.DisplayMember = "Text";
            this.cmbYQ.ValueMember = "Value";
            this.lstYQ.DisplayMember = "Text";
            this.lstYQ.ValueMember = "Value";
            try
            {
                // On failure the old DataSource stays, which is null on first use, and btnOk_Click
                // checks for exactly that.
                this.cmbFL.DataSource = Webapi.GetCategories();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The tray icon is made visible here, so it appears as soon as the form is constructed,
        /// even if the form itself is never shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmLoader));
            this.notifyIcon = new NotifyIcon(this.components);
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.tmiLOCK = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.tmiSET = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.tmiEXIT = new ToolStripMenuItem();
            this.groupBox1 = new DevComponents.DotNetBar.Controls.GroupPanel();
            this.btnYqRemove = new ButtonX();
            this.btnYqAdd = new ButtonX();
            this.lstYQ = new ListBoxAdv();
            this.cmbYQ = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            this.cmbFL = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            this.label2 = new LabelX();
            this.labelX1 = new LabelX();
            this.label1 = new LabelX();
            this.groupBox2 = new DevComponents.DotNetBar.Controls.GroupPanel();
            this.chkBrowse = new CheckBox();
            this.chkLock = new CheckBox();
            this.btnSel = new ButtonX();
            this.txtPath = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.txtApi = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.txtPwd = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.label5 = new LabelX();
            this.label4 = new LabelX();
            this.label3 = new LabelX();
            this.btnOk = new ButtonX();
            this.groupBox3 = new DevComponents.DotNetBar.Controls.GroupPanel();
            this.lstView = new ListView();
            this.btnAdd = new ButtonX();
            this.btnDel = new ButtonX();
            this.contextMenuStrip.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            base.SuspendLayout();
            this.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = (Icon) resources.GetObject("notifyIcon.Icon");
            this.notifyIcon.Text = "仪器运行管理平台";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDoubleClick += new MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            this.contextMenuStrip.ImageScalingSize = new Size(24, 24);
            this.contextMenuStrip.Items.AddRange(new ToolStripItem[] { this.tmiLOCK, this.toolStripMenuItem1, this.tmiSET, this.toolStripMenuItem2, this.tmiEXIT });
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new Size(161, 112);
            this.tmiLOCK.Image = Resources._lock;
            this.tmiLOCK.Name = "tmiLOCK";
            this.tmiLOCK.Size = new Size(160, 32);
            this.tmiLOCK.Text = "锁定屏幕";
            this.tmiLOCK.Click += new EventHandler(this.tmi_LOCK_Click);
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(157, 6);
            this.tmiSET.Image = Resources.set;
            this.tmiSET.Name = "tmiSET";
            this.tmiSET.Size = new Size(160, 32);
            this.tmiSET.Text = "系统配置";
            this.tmiSET.Click += new EventHandler(this.tmi_SET_Click);
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(157, 6);
            this.tmiEXIT.Image = Resources.exit;
            this.tmiEXIT.Name = "tmiEXIT";
            this.tmiEXIT.Size = new Size(160, 32);
            this.tmiEXIT.Text = "退出";
            this.tmiEXIT.Click += new EventHandler(this.tmi_EXIT_Click);
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.CanvasColor = SystemColors.Control;
            this.groupBox1.ColorSchemeStyle = eDotNetBarStyle.Office2007;
            this.groupBox1.Controls.Add(this.btnYqRemove);
            this.groupBox1.Controls.Add(this.btnYqAdd);
            this.groupBox1.Controls.Add(this.lstYQ);
            this.groupBox1.Controls.Add(this.cmbYQ);
            this.groupBox1.Controls.Add(this.cmbFL);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.labelX1);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.DisabledBackColor = Color.Empty;
            this.groupBox1.Location = new Point(18, 18);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new Size(982, 256);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.Style.BackColor2SchemePart = eColorSchemePart.PanelBackground2;
            this.groupBox1.Style.BackColorGradientAngle = 90;
            this.groupBox1.Style.BackColorSchemePart = eColorSchemePart.PanelBackground;
            this.groupBox1.Style.BorderBottom = eStyleBorderType.Solid;
            this.groupBox1.Style.BorderBottomWidth = 1;
            this.groupBox1.Style.BorderColorSchemePart = eColorSchemePart.PanelBorder;
            this.groupBox1.Style.BorderLeft = eStyleBorderType.Solid;
            this.groupBox1.Style.BorderLeftWidth = 1;
            this.groupBox1.Style.BorderRight = eStyleBorderType.Solid;
            this.groupBox1.Style.BorderRightWidth = 1;
            this.groupBox1.Style.BorderTop = eStyleBorderType.Solid;
            this.groupBox1.Style.BorderTopWidth = 1;
            this.groupBox1.Style.CornerDiameter = 4;
            this.groupBox1.Style.CornerType = eCornerType.Rounded;
            this.groupBox1.Style.TextAlignment = eStyleTextAlignment.Center;
            this.groupBox1.Style.TextColorSchemePart = eColorSchemePart.PanelText;
            this.groupBox1.Style.TextLineAlignment = eStyleTextAlignment.Near;
            this.groupBox1.StyleMouseDown.CornerType = eCornerType.Square;
            this.groupBox1.StyleMouseOver.CornerType = eCornerType.Square;
            this.groupBox1.Text = "绑定仪器";
            this.btnYqRemove.AccessibleRole = AccessibleRole.PushButton;
            this.btnYqRemove.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnYqRemove.Location = new Point(908, 165);
            this.btnYqRemove.Margin = new System.Windows.Forms.Padding(4);
            this.btnYqRemove.Name = "btnYqRemove";
            this.btnYqRemove.Size = new Size(44, 44);
            this.btnYqRemove.TabIndex = 4;
            this.btnYqRemove.Text = "-";
            this.btnYqRemove.Click += new EventHandler(this.btnYqRemove_Click);
            this.btnYqAdd.AccessibleRole = AccessibleRole.PushButton;
            this.btnYqAdd.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnYqAdd.Location = new Point(908, 69);
            this.btnYqAdd.Margin = new System.Windows.Forms.Padding(4);
            this.btnYqAdd.Name = "btnYqAdd";
            this.btnYqAdd.Size = new Size(44, 44);
            this.btnYqAdd.TabIndex = 4;
            this.btnYqAdd.Text = "+";
            this.btnYqAdd.Click += new EventHandler(this.btnYqAdd_Click);
            this.lstYQ.AutoScroll = true;
            this.lstYQ.BackgroundStyle.Class = "ListBoxAdv";
            this.lstYQ.BackgroundStyle.CornerType = eCornerType.Square;
            this.lstYQ.ContainerControlProcessDialogKey = true;
            this.lstYQ.DragDropSupport = true;
            this.lstYQ.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.lstYQ.Location = new Point(140, 69);
            this.lstYQ.Name = "lstYQ";
            this.lstYQ.Size = new Size(758, 140);
            this.lstYQ.TabIndex = 2;
            this.lstYQ.Text = "listBoxAdv1";
            this.cmbYQ.DropDownHeight = 250;
            this.cmbYQ.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbYQ.FlatStyle = FlatStyle.Flat;
            this.cmbYQ.Font = new Font("微软雅黑", 10f);
            this.cmbYQ.FormattingEnabled = true;
            this.cmbYQ.IntegralHeight = false;
            this.cmbYQ.ItemHeight = 27;
            this.cmbYQ.Location = new Point(507, 16);
            this.cmbYQ.Margin = new System.Windows.Forms.Padding(4);
            this.cmbYQ.Name = "cmbYQ";
            this.cmbYQ.Size = new Size(442, 35);
            this.cmbYQ.TabIndex = 1;
            this.cmbFL.DropDownHeight = 150;
            this.cmbFL.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFL.FlatStyle = FlatStyle.Flat;
            this.cmbFL.Font = new Font("微软雅黑", 10f);
            this.cmbFL.FormattingEnabled = true;
            this.cmbFL.IntegralHeight = false;
            this.cmbFL.ItemHeight = 27;
            this.cmbFL.Location = new Point(140, 16);
            this.cmbFL.Margin = new System.Windows.Forms.Padding(4);
            this.cmbFL.Name = "cmbFL";
            this.cmbFL.Size = new Size(229, 35);
            this.cmbFL.TabIndex = 0;
            this.cmbFL.SelectedIndexChanged += new EventHandler(this.cmbFL_SelectedIndexChanged);
            this.label2.AutoSize = true;
            this.label2.BackgroundStyle.CornerType = eCornerType.Square;
            this.label2.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label2.Location = new Point(393, 16);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(112, 31);
            this.label2.TabIndex = 1;
            this.label2.Text = "绑定仪器：";
            this.labelX1.AutoSize = true;
            this.labelX1.BackgroundStyle.CornerType = eCornerType.Square;
            this.labelX1.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.labelX1.Location = new Point(30, 69);
            this.labelX1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelX1.Name = "labelX1";
            this.labelX1.Size = new Size(112, 31);
            this.labelX1.TabIndex = 1;
            this.labelX1.Text = "附加仪器：";
            this.label1.AutoSize = true;
            this.label1.BackgroundStyle.CornerType = eCornerType.Square;
            this.label1.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label1.Location = new Point(30, 16);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(112, 31);
            this.label1.TabIndex = 1;
            this.label1.Text = "绑定分类：";
            this.groupBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.CanvasColor = SystemColors.Control;
            this.groupBox2.ColorSchemeStyle = eDotNetBarStyle.Office2007;
            this.groupBox2.Controls.Add(this.chkBrowse);
            this.groupBox2.Controls.Add(this.chkLock);
            this.groupBox2.Controls.Add(this.btnSel);
            this.groupBox2.Controls.Add(this.txtPath);
            this.groupBox2.Controls.Add(this.txtApi);
            this.groupBox2.Controls.Add(this.txtPwd);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.DisabledBackColor = Color.Empty;
            this.groupBox2.Location = new Point(18, 580);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new Size(982, 235);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.Style.BackColor2SchemePart = eColorSchemePart.PanelBackground2;
            this.groupBox2.Style.BackColorGradientAngle = 90;
            this.groupBox2.Style.BackColorSchemePart = eColorSchemePart.PanelBackground;
            this.groupBox2.Style.BorderBottom = eStyleBorderType.Solid;
            this.groupBox2.Style.BorderBottomWidth = 1;
            this.groupBox2.Style.BorderColorSchemePart = eColorSchemePart.PanelBorder;
            this.groupBox2.Style.BorderLeft = eStyleBorderType.Solid;
            this.groupBox2.Style.BorderLeftWidth = 1;
            this.groupBox2.Style.BorderRight = eStyleBorderType.Solid;
            this.groupBox2.Style.BorderRightWidth = 1;
            this.groupBox2.Style.BorderTop = eStyleBorderType.Solid;
            this.groupBox2.Style.BorderTopWidth = 1;
            this.groupBox2.Style.CornerDiameter = 4;
            this.groupBox2.Style.CornerType = eCornerType.Rounded;
            this.groupBox2.Style.TextAlignment = eStyleTextAlignment.Center;
            this.groupBox2.Style.TextColorSchemePart = eColorSchemePart.PanelText;
            this.groupBox2.Style.TextLineAlignment = eStyleTextAlignment.Near;
            this.groupBox2.StyleMouseDown.CornerType = eCornerType.Square;
            this.groupBox2.StyleMouseOver.CornerType = eCornerType.Square;
            this.groupBox2.Text = "系统设置";
            this.chkBrowse.AutoSize = true;
            this.chkBrowse.BackColor = Color.Transparent;
            this.chkBrowse.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.chkBrowse.ForeColor = SystemColors.Highlight;
            this.chkBrowse.Location = new Point(470, 161);
            this.chkBrowse.Name = "chkBrowse";
            this.chkBrowse.Size = new Size(298, 31);
            this.chkBrowse.TabIndex = 5;
            this.chkBrowse.Text = "登入界面显示打开浏览器按钮";
            this.chkBrowse.UseVisualStyleBackColor = false;
            this.chkLock.AutoSize = true;
            this.chkLock.BackColor = Color.Transparent;
            this.chkLock.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.chkLock.ForeColor = SystemColors.Highlight;
            this.chkLock.Location = new Point(30, 161);
            this.chkLock.Name = "chkLock";
            this.chkLock.Size = new Size(384, 31);
            this.chkLock.TabIndex = 5;
            this.chkLock.Text = "锁定Win徽标键(禁用Win+D,Win+E等)";
            this.chkLock.UseVisualStyleBackColor = false;
            this.btnSel.AccessibleRole = AccessibleRole.PushButton;
            this.btnSel.Font = new Font("宋体", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnSel.Location = new Point(908, 70);
            this.btnSel.Margin = new System.Windows.Forms.Padding(4);
            this.btnSel.Name = "btnSel";
            this.btnSel.Size = new Size(44, 32);
            this.btnSel.TabIndex = 4;
            this.btnSel.Text = "…";
            this.btnSel.Click += new EventHandler(this.btnSel_Click);
            this.txtPath.BackColor = SystemColors.Window;
            this.txtPath.Border.CornerType = eCornerType.Square;
            this.txtPath.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtPath.Location = new Point(470, 70);
            this.txtPath.Margin = new System.Windows.Forms.Padding(4);
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new Size(428, 29);
            this.txtPath.TabIndex = 3;
            this.txtApi.Border.CornerType = eCornerType.Square;
            this.txtApi.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtApi.Location = new Point(470, 21);
            this.txtApi.Margin = new System.Windows.Forms.Padding(4);
            this.txtApi.MaxLength = 64;
            this.txtApi.Name = "txtApi";
            this.txtApi.Size = new Size(478, 29);
            this.txtApi.TabIndex = 3;
            this.txtPwd.Border.CornerType = eCornerType.Square;
            this.txtPwd.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtPwd.Location = new Point(470, 118);
            this.txtPwd.Margin = new System.Windows.Forms.Padding(4);
            this.txtPwd.MaxLength = 64;
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.PasswordChar = '*';
            this.txtPwd.Size = new Size(478, 29);
            this.txtPwd.TabIndex = 3;
            this.label5.AutoSize = true;
            this.label5.BackgroundStyle.CornerType = eCornerType.Square;
            this.label5.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label5.Location = new Point(30, 70);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(455, 31);
            this.label5.TabIndex = 1;
            this.label5.Text = "本地存储总目录(按用户记录本地实验档案数据)：";
            this.label4.AutoSize = true;
            this.label4.BackgroundStyle.CornerType = eCornerType.Square;
            this.label4.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label4.Location = new Point(30, 116);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(455, 31);
            this.label4.TabIndex = 1;
            this.label4.Text = "管理员密码(无卡时超级解锁密码，区分大小写)：";
            this.label3.AutoSize = true;
            this.label3.BackgroundStyle.CornerType = eCornerType.Square;
            this.label3.Font = new Font("微软雅黑", 10f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label3.Location = new Point(30, 21);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(442, 31);
            this.label3.TabIndex = 1;
            this.label3.Text = "服务器ServerUrl接口地址，请以http://开头： ";
            this.btnOk.AccessibleRole = AccessibleRole.PushButton;
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnOk.Location = new Point(850, 831);
            this.btnOk.Margin = new System.Windows.Forms.Padding(4);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(150, 45);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "确     定";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.groupBox3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox3.CanvasColor = SystemColors.Control;
            this.groupBox3.ColorSchemeStyle = eDotNetBarStyle.Office2007;
            this.groupBox3.Controls.Add(this.lstView);
            this.groupBox3.DisabledBackColor = Color.Empty;
            this.groupBox3.Location = new Point(18, 291);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox3.Size = new Size(982, 273);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.Style.BackColor2SchemePart = eColorSchemePart.PanelBackground2;
            this.groupBox3.Style.BackColorGradientAngle = 90;
            this.groupBox3.Style.BackColorSchemePart = eColorSchemePart.PanelBackground;
            this.groupBox3.Style.BorderBottom = eStyleBorderType.Solid;
            this.groupBox3.Style.BorderBottomWidth = 1;
            this.groupBox3.Style.BorderColorSchemePart = eColorSchemePart.PanelBorder;
            this.groupBox3.Style.BorderLeft = eStyleBorderType.Solid;
            this.groupBox3.Style.BorderLeftWidth = 1;
            this.groupBox3.Style.BorderRight = eStyleBorderType.Solid;
            this.groupBox3.Style.BorderRightWidth = 1;
            this.groupBox3.Style.BorderTop = eStyleBorderType.Solid;
            this.groupBox3.Style.BorderTopWidth = 1;
            this.groupBox3.Style.CornerDiameter = 4;
            this.groupBox3.Style.CornerType = eCornerType.Rounded;
            this.groupBox3.Style.TextAlignment = eStyleTextAlignment.Center;
            this.groupBox3.Style.TextColorSchemePart = eColorSchemePart.PanelText;
            this.groupBox3.Style.TextLineAlignment = eStyleTextAlignment.Near;
            this.groupBox3.StyleMouseDown.CornerType = eCornerType.Square;
            this.groupBox3.StyleMouseOver.CornerType = eCornerType.Square;
            this.groupBox3.Text = "本机应用";
            this.lstView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstView.HideSelection = false;
            this.lstView.LabelEdit = true;
            this.lstView.Location = new Point(30, 14);
            this.lstView.Margin = new System.Windows.Forms.Padding(4);
            this.lstView.Name = "lstView";
            this.lstView.Size = new Size(918, 209);
            this.lstView.TabIndex = 0;
            this.lstView.UseCompatibleStateImageBehavior = false;
            this.btnAdd.AccessibleRole = AccessibleRole.PushButton;
            this.btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnAdd.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnAdd.Location = new Point(18, 831);
            this.btnAdd.Margin = new System.Windows.Forms.Padding(4);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(150, 45);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "添加应用";
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            this.btnDel.AccessibleRole = AccessibleRole.PushButton;
            this.btnDel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnDel.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnDel.Location = new Point(177, 831);
            this.btnDel.Margin = new System.Windows.Forms.Padding(4);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new Size(150, 45);
            this.btnDel.TabIndex = 3;
            this.btnDel.Text = "删除应用";
            this.btnDel.Click += new EventHandler(this.btnDel_Click);
            this.AcceptButton = this.btnOk;
            base.AutoScaleDimensions = new SizeF(144f, 144f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            base.ClientSize = new Size(1018, 893);
            base.Controls.Add(this.btnDel);
            base.Controls.Add(this.btnAdd);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.groupBox3);
            base.Controls.Add(this.groupBox2);
            base.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.EnableGlass = false;
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.Margin = new System.Windows.Forms.Padding(4);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmLoader";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统配置";
            base.FormClosing += new FormClosingEventHandler(this.frmLoader_FormClosing);
            this.contextMenuStrip.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void InitSetting()
        {
            // The server URL and password come back as stored. The password box receives the
            // stored, encoded value.
            this.txtApi.Text = this.cfg.GetSetting("server_url", "");
            this.txtPwd.Text = this.cfg.GetSetting("unlock_pwd", "");
            this.txtPath.Text = this.cfg.GetSetting("data_path", @"D:\data");
            // The category is selected before the device. Selecting it can reload cmbYQ through
            // cmbFL_SelectedIndexChanged, and the device value must be found in that list.
            this.cmbFL.SelectedValue = this.cfg.GetSetting("bind_category", "");
            this.cmbYQ.SelectedValue = this.cfg.GetSetting("bind_resource", "");
            // With no setting, Win-key locking defaults to on and the browser button to off.
            this.chkLock.Checked = this.cfg.GetSetting("lock_all", true);
            this.chkBrowse.Checked = this.cfg.GetSetting("show_browse", false);
            // Empty pieces are skipped, so "12,,15" looks up only 12 and 15. Only devices present
            // in the current cmbYQ list are restored.
            string[] ids = this.cfg.GetSetting("bind_resources", "").Split(',');
            foreach (string id in ids)
            {
                if (id.HasValue())
                {
                    // If cmbYQ has no list, the cast gives null and FirstOrDefault throws, which
                    // InitAndShow catches and offers a retry.
                    ListItem item = (this.cmbYQ.DataSource as ListItem[]).FirstOrDefault(i => i.Value == id);
                    if (item != null)
                    {
                        this.lstYQ.Items.Add(item);
                    }
                }
            }
        }

        private void LoadDefaultApps()
        {
            // The image lists are set up and attached only once. Later calls reuse the same
            // IconManager.
            if (this.iconManager == null)
            {
                this.smallList.ColorDepth = ColorDepth.Depth32Bit;
                this.largeList.ColorDepth = ColorDepth.Depth32Bit;
                this.smallList.ImageSize = new Size(16, 16);
                this.largeList.ImageSize = new Size(32, 32);
                this.lstView.SmallImageList = this.smallList;
                this.lstView.LargeImageList = this.largeList;
                this.iconManager = new IconManager(this.smallList, this.largeList);
            }
            // A retry after a failed InitSetting fills the list anew.
            this.lstView.Items.Clear();
            // A saved application list takes precedence. Defaults are used only when none has been
            // saved yet.
            if (this.cfg.Applications.Count > 0)
            {
                foreach (NameValueConfigData data in this.cfg.Applications)
                {
                    ListViewItem item = new ListViewItem(data.Name, this.iconManager.AddFileIcon(data.Value)) { Tag = data.Value };
                    this.lstView.Items.Add(item);
                }
            }
            else
            {
                string path;
                ListViewItem item;
                // Each default is added only if its file or search result exists, so the list can
                // end up empty.
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                path = Path.Combine(folderPath, "notepad.exe");
                if (File.Exists(path))
                {
                    item = new ListViewItem("记事本", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                path = Path.Combine(folderPath, "mspaint.exe");
                if (File.Exists(path))
                {
                    item = new ListViewItem("画图", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                path = Path.Combine(folderPath, "calc.exe");
                if (File.Exists(path))
                {
                    item = new ListViewItem("计算器", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                if (AppSearcher.TryGetSoftwarePath(Softwares.WORDPAD, out path))
                {
                    item = new ListViewItem("写字板", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                if (AppSearcher.TryGetSoftwarePath(Softwares.WINWORD, out path))
                {
                    item = new ListViewItem("Word", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                if (AppSearcher.TryGetSoftwarePath(Softwares.EXCEL, out path))
                {
                    item = new ListViewItem("Excel", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                if (AppSearcher.TryGetSoftwarePath(Softwares.POWERPNT, out path))
                {
                    item = new ListViewItem("PowerPoint", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
                if (AppSearcher.TryGetSoftwarePath(Softwares.IEXPLORE, out path))
                {
                    item = new ListViewItem("IE", this.iconManager.AddFileIcon(path)) { Tag = path };
                    this.lstView.Items.Add(item);
                }
            }
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Same choice as the constructor: once set up, a double-click opens the lock screen
            // instead of the settings.
            if (this.appInit)
            {
                this.tmi_LOCK_Click(null, null);
            }
            else
            {
                this.InitAndShow();
            }
        }

        private void SetAutoRun()
        {
            // The executable's full path is registered under a fixed value name, so saving again
            // overwrites the same entry.
            string executablePath = Application.ExecutablePath;
            string name = "PridabexLimsClient";
            try
            {
                this.WriteRegist(name, executablePath);
            }
            catch
            {
                // A second failure is swallowed, so btnOk_Click still goes on to lock even when
                // the key cannot be written, for example without rights to HKLM.
                try
                {
                    this.WriteRegist(name, executablePath);
                }
                catch
                {
                }
            }
        }

        private void tmi_EXIT_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors are ignored so the exit works without a server connection.
                Webapi.PostOnline(this.clientId, 0, 9, "");
            }
            catch
            {
            }
            // The flag must be set before Close, or frmLoader_FormClosing would cancel the close
            // and only hide the form.
            this.isClosing = true;
            base.Close();
            WinLock.UnlockAll(true);
            Application.Exit();
        }

        private void tmi_LOCK_Click(object sender, EventArgs e)
        {
            // The guard keeps the tray menu and double-click from opening a second lock screen
            // while one is open.
            if (this.mainForm == null)
            {
                this.mainForm = new FrmMain();
                this.mainForm.ShowDialog();
                WinLock.UnlockAll(true);
                // The form is disposed and cleared so the next call builds a fresh one.
                this.mainForm.Dispose();
                this.mainForm = null;
                // 退出 while the lock screen was open: under Mono its modal loop took the quit.
                if (this.isClosing)
                {
                    Application.Exit();
                }
            }
        }

        private void tmi_SET_Click(object sender, EventArgs e)
        {
            this.InitAndShow();
        }

        private void WriteRegist(string name, string value)
        {
            string subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Opening the base key in the OS-native view makes a 32-bit process write the 64-bit
            // Run key instead of the redirected one.
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(subKey, true);
            if (key == null)
            {
                // When the key cannot be opened, it is created through Registry.LocalMachine.
                key = Registry.LocalMachine.CreateSubKey(subKey);
            }
            key.SetValue(name, value, RegistryValueKind.String);
            key.Close();
        }

        public bool Inited
        {
            get
            {
                // True once a saved setup exists or the config form has loaded in this session.
                return (this.appInit || this.init);
            }
        }
    }
}
