/*
 * An unlock dialog that trims the typed password and MD5-encodes it as upper-case hex. It closes
 * with OK only when the result equals the unlock_pwd setting.
 */
using DevComponents.DotNetBar;
using Pridabex.Util;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class FrmPwd : Office2007Form
    {
        private LabelX label1;
        private DevComponents.DotNetBar.Controls.TextBoxX txtPwd;
        private ButtonX btnOk;
        private ButtonX btnCancel;

        public FrmPwd()
        {
            this.InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The password is kept only in its encoded form.
            if (this.txtPwd.Text.Trim().Encode(true) == Global.Config.GetSetting("unlock_pwd", ""))
            {
                base.DialogResult = DialogResult.OK;
            }
            else
            {
                MsgHelper.ShowError("超级解锁密码错误！");
                // Selecting the whole wrong entry lets the next attempt simply overwrite it.
                this.txtPwd.SelectAll();
                this.txtPwd.Focus();
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new LabelX();
            this.txtPwd = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.btnOk = new ButtonX();
            this.btnCancel = new ButtonX();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label1.Location = new Point(20, 20);
            this.label1.Text = "请输入超级解锁密码：";
            this.txtPwd.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtPwd.Location = new Point(20, 50);
            this.txtPwd.MaxLength = 64;
            this.txtPwd.PasswordChar = '*';
            this.txtPwd.Size = new Size(300, 28);
            this.btnOk.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnOk.Location = new Point(110, 95);
            this.btnOk.Size = new Size(100, 32);
            this.btnOk.Text = "确  定";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnCancel.Location = new Point(220, 95);
            this.btnCancel.Size = new Size(100, 32);
            this.btnCancel.Text = "取  消";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            base.ClientSize = new Size(340, 145);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.txtPwd);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.btnCancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmPwd";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            base.TopMost = true;
            this.Text = "管理员解锁";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
