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

                    // check version
                    if (string.Compare(this.NewVersion, this.Version) > 0)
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
