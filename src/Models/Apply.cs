/*
 * One row of the list that Webapi.GetApplys returns for the given devices, tied to a device by
 * Device_Id.
 */
using System;

namespace Pridabex.LIMS.Models
{
    public class Apply
    {
        public Guid Device_Id { get; set; }
        public DateTime Yyrq { get; set; }
        public string Yysd { get; set; }
        public decimal Hours { get; set; }
        public string Mobile { get; set; }
        public string Ktz_Name { get; set; }
        public string XsType_Name { get; set; }
        public string St_Name { get; set; }
    }
}
