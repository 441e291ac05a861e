/*
 * Tracks who is logged in at this client and the server-side usage record that goes with a
 * non-admin login. Login saves a record through Webapi and keeps the user only if a non-null
 * record comes back. Logout ends that record and clears all state. The attachment methods work on
 * the current record, so they need a non-admin login first.
 */
using Pridabex.LIMS.Api;
using Pridabex.LIMS.Models;
using Pridabex.Util;
using System;

namespace Pridabex.LIMS.Auth
{
    public class Session
    {
        public DateTime? LoginTime { get; private set; }
        public bool Logined { get { return this.User != null; } }
        /// <summary>
        /// The admin account is recognized only by its login name; it gets no record and no login
        /// time.
        /// </summary>
        public bool IsAdmin { get { return Logined && this.User.LoginName == "admin"; } }
        public bool Working { get { return Logined && this.User.LoginName != "admin"; } }
        public User User { get; private set; }
        public Record Record { get; private set; }

        public Session()
        {
            // User is null here, so Logout makes no server call and only sets every field to null.
            this.Logout();
        }

        public void Login(User user, string name)
        {
            this.User = user;
            if (!IsAdmin)
            {
                this.LoginTime = DateTime.Now;
                var config = Global.Config;
                try
                {
                    // If PostRecord throws, the finally block still clears the user, and the
                    // exception reaches the caller.
                    this.Record = Webapi.PostRecord(user.Id, user.RefCode, config.GetSetting<string>("client_id", ""), config.GetSetting<string>("bind_resource", ""), user.Apply_Id, name);
                }
                finally
                {
                    // the user counts as logged in only once the server has saved the record
                    if (this.Record == null)
                    {
                        this.LoginTime = null;
                        this.User = null;
                    }
                }
            }
        }

        public void Logout()
        {
            if (Logined && !IsAdmin)
            {
                try
                {
                    // A failure to end the record is ignored, so logout still clears local state.
                    Webapi.EndRecord(this.Record.Id);
                }
                catch { }
            }

            LoginTime = null;
            User = null;
            Record = null;
        }

        /// <summary>
        /// Replaces the attachment locally and deletes the previous file on the server first; the
        /// server record changes only when UploadAttach runs.
        /// </summary>
        public void SetAttach(string attach)
        {
            if (this.Record.Attach.HasValue())
            {
                try
                {
                    Webapi.DeleteFile(this.Record.Attach);
                }
                catch { }
            }
            this.Record.Attach = attach;
        }

        public void UploadAttach()
        {
            try
            {
                if (this.Record.Attach.HasValue())
                {
                    Webapi.PutRecord(this.Record.Id, this.Record.Attach);
                }
            }
            catch { }
        }
    }
}
