/*
 * Reply to PostOnline2: the client status plus an optional end time.
 */
using System;

namespace Pridabex.LIMS.Models
{
    public class OnlineStatus
    {
        public ClientStatus Status { get; set; }
        public DateTime? EdTime { get; set; }
    }
}
