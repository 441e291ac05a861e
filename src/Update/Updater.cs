/*
 * Asks the server for the latest version of this app and records a newer one in the config.
 * CheckUpdate stores the title and publish date. When the server's version is higher than
 * app_version, it also writes the update URL, version and change log, saves the config and returns
 * true. Any failure, including a missing or unparsable version string, returns false.
 */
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
                var appVersion = Api.Webapi.GetVersion(appId);
                if (appVersion != null)
                {
                    this.Version = this.Config.GetSetting("app_version", "");
                    this.NewVersion = appVersion.Version;
                    this.Config.SetSetting("app_title", appVersion.Title);
                    // These two settings are set on every successful reply, but Save is called
                    // only in the update branch below.
                    this.Config.SetSetting("app_pubdate", appVersion.Publish.ToDateStr("yyyyMMdd"));

                    // check version, each part as a number: v2.10.0 is newer than v2.9.0
                    if (new Version(this.NewVersion.TrimStart('v', 'V')) > new Version(this.Version.TrimStart('v', 'V')))
                    {
                        // Commas in the URL become slashes, so "a,b,c" becomes "a/b/c".
                        this.Config.SetSetting("update_url", appVersion.UpdateUrl.Replace(",", "/"));
                        this.Config.SetSetting("update_version", this.NewVersion);
                        this.Config.SetSetting("update_log", appVersion.ChangeLog);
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
