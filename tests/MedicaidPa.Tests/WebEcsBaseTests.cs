/*
 * Checks the agent base class and script settings without running the agent: parsing the startup
 * file, expanding a download date range, mapping transmit modes to jobs, and loading portal
 * settings. Tests that need files use an AgentRun folder through InFolder; the others call the
 * methods directly.
 */
using System.Collections;
using System.IO;
using System.Linq;
using WebEcs;
using Xunit;

namespace MedicaidPa.Tests
{
    public class WebEcsBaseTests
    {
        [Fact]
        public void StartupFileFillsEveryField()
        {
            using (AgentRun arRun = new AgentRun())
            {
                // The empty NewPassword element must yield "" rather than null.
                File.WriteAllText(arRun.Ecs("EcsInfo.ccs"), "<?xml version=\"1.0\"?>\n<EcsInfo><Username>ann</Username><Password>p1</Password><NewPassword/>"
                    + "<TransmitMode>4</TransmitMode><RunMode>1</RunMode><DownloadFrom>12/01/2026</DownloadFrom><DownloadThru>12/03/2026</DownloadThru></EcsInfo>");
                WebEcsBase webEcsBase = new WebEcsBase();
                arRun.InFolder(webEcsBase.GetStartupInformation);

                Assert.Equal(new[] { "ann", "p1", "", "4", "1", "12/01/2026", "12/03/2026" }, new[] { webEcsBase.sUsername, webEcsBase.sPassword,
                    webEcsBase.sNewPassword, webEcsBase.sTransmitMode, webEcsBase.sRunMode, webEcsBase.sDownloadFrom, webEcsBase.sDownloadThru });
            }
        }

        [Fact]
        public void DateRangeRunsFromThroughThru()
        {
            WebEcsBase webEcsBase = new WebEcsBase();
            ArrayList alDays = new ArrayList();
            // The range is inclusive at both ends and crosses a year boundary, giving four days.
            webEcsBase.GenerateDownloadDateRange("12/30/2026", "01/02/2027", alDays, 1);
            Assert.Equal(new object[] { "12/30/2026", "12/31/2026", "01/01/2027", "01/02/2027" }, alDays.ToArray());

            alDays.Clear();
            // An empty thru date runs from the start date down to AgentRun.Day(0), in the order
            // shown.
            webEcsBase.GenerateDownloadDateRange(AgentRun.Day(2), "", alDays, 1);
            Assert.Equal(new object[] { AgentRun.Day(2), AgentRun.Day(1), AgentRun.Day(0) }, alDays.ToArray());

            alDays.Clear();
            // A start date after the thru date gives no days.
            webEcsBase.GenerateDownloadDateRange("12/05/2026", "12/04/2026", alDays, 1);
            Assert.Empty(alDays);
        }

        [Fact]
        public void TransmitModesChooseTheJobs()
        {
            WebEcsBase webEcsBase = new WebEcsBase();
            string[] asJobs = new[] { "0", "1", "2", "4", "3" }.Select(sMode => (webEcsBase.CheckIfDoingUpload(sMode) ? "U" : "-")
                + (webEcsBase.CheckIfDoingDownload(sMode) ? "D" : "-") + (webEcsBase.CheckIfDoingRemittance(sMode) ? "R" : "-")).ToArray();
            // The results map mode 0 to upload and download, 1 to upload, 2 to download, 4 to
            // remittance, and 3 to none.
            Assert.Equal(new[] { "UD-", "U--", "-D-", "--R", "---" }, asJobs);
        }

        [Fact]
        public void SettingsFileOverridesOnlyItsSettings()
        {
            using (AgentRun arRun = new AgentRun())
            {
                WebScript webScript = new WebScript();
                arRun.InFolder(webScript.InitializeWebScript);

                // Both URLs must come from the run's folder, while the username box keeps
                // "j_username", so only the settings present in the file change.
                Assert.Equal(arRun.sBase + "test/", webScript.sTestingUrl);
                Assert.Equal(arRun.sBase, webScript.sProductionUrl);
                Assert.Equal("j_username", webScript.sUsernameEditBox);
            }
        }
    }
}
