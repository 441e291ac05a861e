/*
 * A modal dialog that zips a folder and uploads the archive while showing progress. Showing the
 * form starts the BackgroundWorker. Its DoWork runs off the UI thread: it creates the zip in the
 * temp folder and streams it as one multipart/form-data POST to Webapi.GetUploadUrl(), reporting
 * the percentage sent. RunWorkerCompleted runs back on the UI thread. An error closes the dialog
 * with Cancel; otherwise the returned path goes to Global.Session.SetAttach and UploadAttach
 * before the dialog closes with OK. The form has no control box, so only the end of the worker
 * closes it.
 */
using DevComponents.DotNetBar;
using Pridabex.Https;
using Pridabex.LIMS.Api;
using Pridabex.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class FrmProgress : Office2007Form
    {
        private string folder;
        private BackgroundWorker worker;
        private LabelX lblInfo;
        private ProgressBar progressBar;

        public FrmProgress(string folder)
        {
            this.InitializeComponent();
            this.folder = folder;
        }

        private void FrmProgress_Shown(object sender, EventArgs e)
        {
            // The worker starts only once the dialog is on screen, and setting DialogResult on
            // completion is what closes the modal form.
            this.worker.RunWorkerAsync();
        }

        // Zips the work folder to a temporary archive and sends it to the server as one file;
        // the result is the path the server keeps it under.
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string zip = Path.Combine(Path.GetTempPath(), Path.GetFileName(this.folder) + ".zip");
            // The archive is named after the folder, so C:\work\exp1 becomes exp1.zip in the temp
            // folder. A leftover file of that name is deleted first, because CreateFromDirectory
            // throws when the target already exists.
            File.Delete(zip);
            ZipFile.CreateFromDirectory(this.folder, zip);
            try
            {
                // The boundary is the clock's tick count in hex. head opens the single file part
                // named "file", and tail closes the body with the boundary followed by "--".
                string boundary = "----" + DateTime.Now.Ticks.ToString("x");
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(zip) + "\"\r\nContent-Type: application/zip\r\n\r\n");
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Webapi.GetUploadUrl());
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.Headers[HttpRequestHeader.Authorization] = Http.Instance.Client.Authorization;
                // With buffering off, the file goes out as it is read. This requires ContentLength
                // to be set beforehand, which is why it is the exact sum of head, file and tail
                // lengths.
                request.AllowWriteStreamBuffering = false;
                using (FileStream file = File.OpenRead(zip))
                {
                    request.ContentLength = head.Length + file.Length + tail.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(head, 0, head.Length);
                        byte[] buffer = new byte[0x10000];
                        int count;
                        while ((count = file.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, count);
                            // The percentage counts archive bytes only; for example, 131072 of
                            // 524288 bytes gives 25. Math.Max keeps an empty file from dividing by
                            // zero.
                            this.worker.ReportProgress((int)(file.Position * 100 / Math.Max(1, file.Length)));
                        }
                        stream.Write(tail, 0, tail.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // The response body is read as a JSON string, the server's path for the file,
                    // and passed on as e.Result.
                    e.Result = reader.ReadToEnd().FromJson<string>();
                }
            }
            finally
            {
                // The temporary archive is removed whether the upload succeeds or throws.
                File.Delete(zip);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The first progress report replaces the initial compressing text with the uploading
            // text.
            this.lblInfo.Text = "正在上传实验档案……";
            this.progressBar.Value = e.ProgressPercentage;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error holds any exception from zipping, sending or parsing. e.Result must not be
            // read in that case, because reading it would throw.
            if (e.Error != null)
            {
                MsgHelper.ShowError("上传失败：" + e.Error.GetMessage());
                base.DialogResult = DialogResult.Cancel;
                return;
            }

            // The new archive replaces the record's previous one.
            Global.Session.SetAttach((string)e.Result);
            Global.Session.UploadAttach();
            base.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.worker = new BackgroundWorker();
            this.lblInfo = new LabelX();
            this.progressBar = new ProgressBar();
            base.SuspendLayout();
            this.worker.WorkerReportsProgress = true;
            this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.lblInfo.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.lblInfo.Location = new Point(20, 15);
            this.lblInfo.Size = new Size(380, 28);
            this.lblInfo.Text = "正在压缩实验档案……";
            this.progressBar.Location = new Point(20, 50);
            this.progressBar.Size = new Size(380, 24);
            base.ClientSize = new Size(420, 95);
            base.ControlBox = false;
            base.Controls.Add(this.lblInfo);
            base.Controls.Add(this.progressBar);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "FrmProgress";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            base.TopMost = true;
            this.Text = "上传实验档案";
            base.Shown += new EventHandler(this.FrmProgress_Shown);
            base.ResumeLayout(false);
        }
    }
}
