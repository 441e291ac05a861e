/*
 * Every call runs netsh as a hidden child process and parses the text it prints. The network list
 * comes from "wlan show networks", and an entry is marked connected when its name equals the SSID
 * that "wlan show interfaces" reports.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Pridabex.Desktop
{
    // Wi-Fi through Windows' netsh: the networks in reach, the one connected, and connecting.
    public class WifiManager
    {
        /// <summary>
        /// ToString is the text a list control shows; the connected network gets a marker after its
        /// name.
        /// </summary>
        public class WifiNetwork
        {
            public string Ssid { get; set; }
            public bool IsConnected { get; set; }

            public override string ToString()
            {
                return this.IsConnected ? this.Ssid + "（已连接）" : this.Ssid;
            }
        }

        public List<WifiNetwork> GetConnectableNetworks()
        {
            // "SSID 1 : name" in the list of networks; "    SSID   : name" for the connected one
            Match connected = Regex.Match(WifiManager.Netsh("wlan show interfaces"), @"^\s*SSID\s*:\s*(.*?)\s*$", RegexOptions.Multiline);
            List<WifiNetwork> networks = new List<WifiNetwork>();
            // The pattern is anchored at the line start and needs a number after "SSID". Only the
            // numbered list entries match; the indented interface format does not.
            foreach (Match match in Regex.Matches(WifiManager.Netsh("wlan show networks"), @"^SSID \d+\s*:\s*(.*?)\s*$", RegexOptions.Multiline))
            {
                string ssid = match.Groups[1].Value;
                // Names are compared exactly. When no interface reports an SSID, the match fails
                // and every network is marked not connected.
                networks.Add(new WifiNetwork { Ssid = ssid, IsConnected = connected.Success && connected.Groups[1].Value == ssid });
            }

            return networks;
        }

        public void ConnectToWifi(string ssid)
        {
            // The name is wrapped in quotes so names with spaces pass as one argument. netsh's
            // output, including any failure text, is discarded.
            WifiManager.Netsh("wlan connect name=\"" + ssid + "\"");
        }

        private static string Netsh(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("netsh", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(info))
            {
                // All output is read before WaitForExit, so netsh cannot stall on a full pipe
                // while this waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
