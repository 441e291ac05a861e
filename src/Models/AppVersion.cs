/*
 * Version information returned by the update query; Updater compares Version and stores the other
 * fields in the config.
 */
using System;

namespace Pridabex.LIMS.Models
{
    public class AppVersion
    {
        public string Version { get; set; }
        public string Title { get; set; }
        public DateTime Publish { get; set; }
        public string UpdateUrl { get; set; }
        public string ChangeLog { get; set; }
    }
}
