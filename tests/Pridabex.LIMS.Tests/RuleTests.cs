/*
 * Checks rules beneath the forms: the client's auth signature, the updater's version comparison,
 * settings persistence and the countdown text. The first two tests use a Lab for its server and
 * configuration; the last two need none.
 */
using Pridabex.Config;
using Pridabex.Https;
using Pridabex.LIMS.Api;
using Pridabex.LIMS.Update;
using Pridabex.Util;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Pridabex.LIMS.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// The auth value is a 16-character token and the MD5 of CLIENT with that token, joined by
        /// a dash. A request signed with any other digest returns null and shows the unauthorized
        /// message.
        /// </summary>
        [Fact]
        public void AuthSignatureAgreesWithMd5HelperAndAnyOtherIsRefused()
        {
            using (Lab lab = new Lab())
            {
                string[] auth = Webapi.GetAuth().Split('-');
                Assert.Equal(16, auth[0].Length);
                Assert.Equal(Md5Helper.ComputeMd5("CLIENT", auth[0]), auth[1]);
                Assert.NotNull(Webapi.GetCategories());

                Http.Instance.SetAuth(Webapi.AuthType, auth[0] + "-" + Md5Helper.ComputeMd5("CLIENT", "other"));
                Assert.Null(Webapi.GetCategories());
                Assert.Equal("客户端未授权！", lab.Messages.Single());
            }
        }

        /// <summary>
        /// Versions compare by number, not as text. v2.11.0 and v2.10.0 give no update against
        /// v2.10.0, while v2.9.0 does, even though "v2.9.0" sorts after "v2.10.0" as a string. Only
        /// then are the update address and version saved to the file.
        /// </summary>
        [Fact]
        public void UpdaterReportsOnlyANewerVersionAndKeepsItsAddress()
        {
            using (Lab lab = new Lab(data => data["Version"]["Version"] = "v2.10.0"))
            {
                Updater updater = new Updater(Global.Config);
                Global.Config.SetSetting("app_version", "v2.11.0");
                Assert.False(updater.CheckUpdate());
                Global.Config.SetSetting("app_version", "v2.10.0");
                Assert.False(updater.CheckUpdate());
                Assert.Equal("实验室仪器运行管理平台", Global.Config.GetSetting("app_title", ""));
                Assert.Equal("20261201", Global.Config.GetSetting("app_pubdate", ""));

                Global.Config.SetSetting("app_version", "v2.9.0");
                Assert.True(updater.CheckUpdate());
                AppConfig saved = new AppConfig(Path.Combine(lab.Folder, "Pridabex.LIMS.json"));
                Assert.Equal("download/lims-client-v2.0.0.zip v2.10.0", saved.GetSetting("update_url", "") + " " + saved.GetSetting("update_version", ""));
            }
        }

        /// <summary>
        /// A value that is not a boolean, such as maybe, and a key never saved both return the
        /// default passed in.
        /// </summary>
        [Fact]
        public void SettingsReadBackWhatWasSavedWithDefaultsForMissingOrMalformedValues()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            AppConfig config = new AppConfig(file);
            config.SetSetting("lock_all", "false");
            config.SetSetting("show_browse", "true");
            config.SetSetting("app_init", "maybe");
            config.SetSetting("server_url", "http://lab");
            config.Applications.Add(new NameValueConfigData { Name = "记事本", Value = "notepad.exe" });
            config.Save();

            AppConfig read = new AppConfig(file);
            File.Delete(file);
            Assert.False(read.GetSetting("lock_all", true));
            Assert.True(read.GetSetting("show_browse", false));
            Assert.True(read.GetSetting("app_init", true));
            Assert.Equal("http://lab", read.GetSetting("server_url", ""));
            Assert.Equal("D:\\data", read.GetSetting("data_path", "D:\\data"));
            Assert.Equal("记事本=notepad.exe", read.Applications.Single().Name + "=" + read.Applications.Single().Value);
        }

        /// <summary>
        /// An end 3690.5 s ahead reads 01 : 01 : 30 with remain true; the half second absorbs time
        /// passing before the call. An end 10 min 5 s in the past counts up instead, with remain
        /// false and ts.Minutes at 10.
        /// </summary>
        [Fact]
        public void TimeToTheEndCountsDownThenUp()
        {
            bool remain;
            TimeSpan ts;
            Assert.Equal("01 : 01 : 30", DateTime.Now.AddSeconds(3690.5).ToFromNow(out remain, out ts));
            Assert.True(remain);
            Assert.Equal("00 : 10 : 05", DateTime.Now.AddMinutes(-10).AddSeconds(-5).ToFromNow(out remain, out ts));
            Assert.False(remain);
            Assert.Equal(10, ts.Minutes);
        }
    }
}
