using Pridabex.Util;
using System;

namespace Pridabex.LIMS.Update
{
    public class Updater
    {
        public Config.AppConfig Config { get; private set; }

        public string Version { get; private set; }
        public string NewVersion { get; private set; }
        
        public Updater(Config.AppConfig config)
        {
            this.Config = config;            
        }

        public bool CheckUpdate()
        {
            try
            {
                string appId = this.Config.GetSetting("app_id", "");
                var appVerion = Api.Webapi.GetVersion(appId);
                if (appVerion != null)
                {
                    this.Version = this.Config.GetSetting("app_version", "");
                    this.NewVersion = appVerion.Version;
                    this.Config.SetSetting("app_title", appVerion.Title);
                    this.Config.SetSetting("app_pubdate", appVerion.Publish.ToDateStr("yyyyMMdd"));

                    // check version, each part as a number: v2.10.0 is newer than v2.9.0
                    if (new Version(this.NewVersion.TrimStart('v', 'V')) > new Version(this.Version.TrimStart('v', 'V')))
                    {
                        this.Config.SetSetting("update_url", appVerion.UpdateUrl.Replace(",", "/"));
                        this.Config.SetSetting("update_version", this.NewVersion);
                        this.Config.SetSetting("update_log", appVerion.ChangeLog);
                        this.Config.Save();
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }
    }
}
