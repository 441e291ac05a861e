/*
 * A user as the server returns it, used by the login and naming dialogs; the start and end times
 * may be absent.
 */
using System;

namespace Pridabex.LIMS.Models
{
    public class User
    {
        public string Id { get; set; }
        public string LoginName { get; set; }
        public string UserName { get; set; }
        public string RefCode { get; set; }
        public string Apply_Id { get; set; }
        public DateTime? StTime { get; set; }
        public DateTime? EdTime { get; set; }
    }
}
