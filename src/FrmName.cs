/*
 * A second step after login. It shows the user's UserName and RefCode and asks for an experiment
 * name, then starts the session with Global.Session.Login(user, name). OK is returned only after
 * that call succeeds. If the call throws, the dialog stays open and shows the innermost exception
 * message.
 */
using DevComponents.DotNetBar;
using Pridabex.LIMS.Models;
using Pridabex.Util;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class FrmName : Office2007Form
    {
        private User user;
        private LabelX lblUser;
        private LabelX label1;
        private DevComponents.DotNetBar.Controls.TextBoxX txtName;
        private ButtonX btnOk;
        private ButtonX btnCancel;

        public FrmName(User user)
        {
            this.InitializeComponent();
            this.user = user;
            this.lblUser.Text = "姓名：" + user.UserName + "    学号：" + user.RefCode;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = this.txtName.Text.Trim();
            // The check runs after trimming, so a name made only of spaces is refused before any
            // call is made.
            if (!name.HasValue())
            {
                MsgHelper.ShowError("实验名称不能为空！");
                return;
            }

            try
            {
                // Starts the experiment: the server keeps a record of it under this name.
                Global.Session.Login(this.user, name);
                base.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MsgHelper.ShowError(ex.GetMessage());
            }
        }

        private void InitializeComponent()
        {
            this.lblUser = new LabelX();
            this.label1 = new LabelX();
            this.txtName = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.btnOk = new ButtonX();
            this.btnCancel = new ButtonX();
            base.SuspendLayout();
            this.lblUser.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.lblUser.ForeColor = Color.Green;
            this.lblUser.Location = new Point(20, 15);
            this.lblUser.Size = new Size(380, 40);
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label1.Location = new Point(20, 79);
            this.label1.Text = "实验名称：";
            this.txtName.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.txtName.Location = new Point(110, 75);
            this.txtName.MaxLength = 64;
            this.txtName.Size = new Size(290, 28);
            this.btnOk.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnOk.Location = new Point(190, 120);
            this.btnOk.Size = new Size(100, 32);
            this.btnOk.Text = "开始实验";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.btnCancel.Location = new Point(300, 120);
            this.btnCancel.Size = new Size(100, 32);
            this.btnCancel.Text = "取  消";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            base.ClientSize = new Size(420, 170);
            base.Controls.Add(this.lblUser);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.txtName);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.btnCancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmName";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            base.TopMost = true;
            this.Text = "开始实验";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
