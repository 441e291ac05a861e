/*
 * A login dialog that checks a user name and password through Webapi.Login. On an accepted answer
 * that carries a user, it keeps that user in User and closes with DialogResult.OK, so the caller
 * reads User only after OK. Any other answer leaves the dialog open so the user can retry or
 * cancel. A second button opens the server_url setting with the shell; it is visible only when the
 * show_browse setting is true.
 */
using DevComponents.DotNetBar;
using Pridabex.LIMS.Api;
using Pridabex.LIMS.Models;
using Pridabex.Util;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class FrmLogin : Office2007Form
    {
        private LabelX label1;
        private LabelX label2;
        private DevComponents.DotNetBar.Controls.TextBoxX txtUid;
        private DevComponents.DotNetBar.Controls.TextBoxX txtPwd;
        private ButtonX btnOk;
        private ButtonX btnCancel;
        private ButtonX btnBrowse;

        public User User { get; private set; }

        public FrmLogin()
        {
            this.InitializeComponent();
            this.btnBrowse.Visible = Global.Config.GetSetting("show_browse", false);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string uid = this.txtUid.Text.Trim();
            string pwd = this.txtPwd.Text;
            // The user name is trimmed but the password is not, so spaces around the password are
            // sent as part of it.
            if (!uid.HasValue() || !pwd.HasValue())
            {
                MsgHelper.ShowError("用户名和密码不能为空！");
                return;
            }

            try
            {
                // A refused login has already been shown by the api call.
                var result = Webapi.Login(uid, pwd);
                if (result.Success && result.Value != null)
                {
                    this.User = result.Value;
                    base.DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                MsgHelper.ShowError(ex.GetMessage());
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // With no server_url setting the path is empty and Process.Start throws, which the
                // catch below reports.
                Process.Start(Global.Config.GetSetting("server_url", ""));
            }
            catch (Exception ex)
            {
                MsgHelper.ShowError(ex.GetMessage());
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new LabelX();
            this.label2 = new LabelX();
            this.txtUid = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.txtPwd = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.btnOk = new ButtonX();
            this.btnCancel = new ButtonX();
            this.btnBrowse = new ButtonX();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label1.Location = new Point(20, 24);
            this.label1.Text = "用户名：";
            this.label2.AutoSize = true;
            this.label2.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label2.Location = new Point(20, 64);
            this.label2.Text = "密  码：";
            this.txtUid.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtUid.Location = new Point(100, 20);
            this.txtUid.MaxLength = 64;
            this.txtUid.Size = new Size(240, 28);
            this.txtPwd.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtPwd.Location = new Point(100, 60);
            this.txtPwd.MaxLength = 64;
            this.txtPwd.PasswordChar = '*';
            this.txtPwd.Size = new Size(240, 28);
            this.btnBrowse.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnBrowse.Location = new Point(20, 105);
            this.btnBrowse.Size = new Size(100, 32);
            this.btnBrowse.Text = "打开浏览器";
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            this.btnOk.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnOk.Location = new Point(130, 105);
            this.btnOk.Size = new Size(100, 32);
            this.btnOk.Text = "登  入";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnCancel.Location = new Point(240, 105);
            this.btnCancel.Size = new Size(100, 32);
            this.btnCancel.Text = "取  消";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            base.ClientSize = new Size(360, 155);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.txtUid);
            base.Controls.Add(this.txtPwd);
            base.Controls.Add(this.btnBrowse);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.btnCancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmLogin";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            base.TopMost = true;
            this.Text = "用户登入";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
