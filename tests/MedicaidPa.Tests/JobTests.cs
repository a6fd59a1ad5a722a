/*
 * Runs the billing agent end to end against a local test portal and checks what it leaves behind.
 * Each test builds an AgentRun, writes a startup file (except the missing-file case), stages
 * claims or reports, runs or starts the agent, and then reads the .ccs files, the received and
 * downloaded folders and the registry. The two shared helpers hold the checks common to most runs.
 * Tests that start the agent without waiting poll its output and then write WebEcsAbort.ccs,
 * because the agent keeps running until that file appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using WebEcs;
using Xunit;

namespace MedicaidPa.Tests
{
    // Each job run as the billing software runs it: startup file, agent, then what it left.
    public class JobTests
    {
        /// <summary>
        /// Each received claim must contain "ISA*" followed by its own name, which ties every
        /// received file to the claim that produced it. The upload folder must end up empty, and
        /// the capture must report the count: one claim gives "1 files have been uploaded".
        /// </summary>
        static void AssertUploaded(AgentRun arRun, params string[] asClaims)
        {
            foreach (string sClaim in asClaims)
            {
                Assert.Equal("ISA*" + sClaim, File.ReadAllText(Path.Combine(arRun.sData, "received", sClaim)));
            }
            Assert.Empty(Directory.GetFiles(arRun.Ecs("MedicaidPa\\Upload\\")));
            Assert.Contains(asClaims.Length + " files have been uploaded", arRun.Read("WebEcsCapture.ccs"));
        }

        /// <summary>
        /// Both the capture and the log must carry the same finish line, and WebEcsDone.ccs must
        /// exist whether or not the run succeeded.
        /// </summary>
        static void AssertFinished(AgentRun arRun, bool bSuccessfully)
        {
            Assert.Contains(bSuccessfully ? "Agent Finished Successfully" : "Agent Did NOT Finish Successfully", arRun.Read("WebEcsCapture.ccs"));
            Assert.Contains(bSuccessfully ? "Agent Finished Successfully" : "Agent Did NOT Finish Successfully", arRun.Read("WebEcsLog.ccs"));
            Assert.True(File.Exists(arRun.Ecs("WebEcsDone.ccs")));
        }

        [Fact]
        public void NoStartupFileStopsTheAgent()
        {
            using (AgentRun arRun = new AgentRun())
            {
                arRun.Run();
                // With no startup file the agent stops before its normal end, so no done file is
                // written, unlike every run checked by AssertFinished.
                Assert.Contains("Agent startup script not found", arRun.Read("WebEcsCapture.ccs"));
                Assert.False(File.Exists(arRun.Ecs("WebEcsDone.ccs")));
            }
        }

        [Fact]
        public void UploadSendsEveryClaimFile()
        {
            using (AgentRun arRun = new AgentRun())
            {
                // Removing the browser settings key first means the registry values checked below
                // can only have been written by this run.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\Internet Explorer", false);
                arRun.WriteStartup("1", "1");
                arRun.AddUpload("claim1.837");
                arRun.AddUpload("claim2.837");
                arRun.Run();

                AssertUploaded(arRun, "claim1.837", "claim2.837");
                AssertFinished(arRun, true);
                // The startup file is consumed by a successful run.
                Assert.False(File.Exists(arRun.Ecs("EcsInfo.ccs")));
                Assert.Contains("Medicaid PA Web ECS Started", arRun.Read("WebEcsActivity.ccs"));
                Assert.Equal("c:\\norrimex\\ecs\\MedicaidPa\\Download\\", Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer", "Download Directory", null));
                Assert.Equal("no", Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer\\New Windows", "PopupMgr", null));
                // The portal's https domain must be recorded under ZoneMap with the value 2.
                Assert.Equal(2, Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\hpe.com\\b2b.bes.svcs", "https", null));
            }
        }

        [Fact]
        public void DownloadTakesWantedTypesInTheDateRange()
        {
            using (AgentRun arRun = new AgentRun())
            {
                arRun.WriteStartup("2", "0");
                // Mode 2 downloads only. Of these batches, only the one added with 3 comes back.
                // The batches added with 9 and 0 fall outside the range, and .835 is left to the
                // remittance job.
                arRun.AddReports(3, ".ZZZ", ".TXN", ".997", ".999", ".835");
                arRun.AddReports(9, ".997");
                arRun.AddReports(0, ".TXN");
                // A name shorter than the portal's own.
                arRun.AddReport("R3.997", 3);
                Directory.CreateDirectory(arRun.Ecs("MedicaidPa\\Download\\"));
                // old.txt is missing from the expected list, so a leftover file in the download
                // folder must not appear in the result.
                File.WriteAllText(Path.Combine(arRun.Ecs("MedicaidPa\\Download\\"), "old.txt"), "old");
                arRun.Run();

                // The expected names are in ordinal order: digits sort before letters, and ".997"
                // sorts before ".TXN".
                Assert.Equal(new[] { "20261201-0000000003.997", "20261201-0000000003.999", "20261201-0000000003.TXN", "20261201-0000000003.ZZZ", "R3.997" }, arRun.Downloaded());
                AssertFinished(arRun, true);
            }
        }

        [Fact]
        public void RemittanceTakesOnly835Files()
        {
            using (AgentRun arRun = new AgentRun())
            {
                // Mode 4 is remittance. Only .835 files from the batch added with 2 are taken.
                arRun.WriteStartup("4", "1");
                arRun.AddReports(2, ".835", ".997");
                arRun.AddReports(8, ".835");
                arRun.Run();

                Assert.Equal(new[] { "20261201-0000000002.835" }, arRun.Downloaded());
                AssertFinished(arRun, true);
            }
        }

        [Fact]
        public void UploadThenDownload()
        {
            using (AgentRun arRun = new AgentRun())
            {
                // Mode 0 does both jobs in one run.
                arRun.WriteStartup("0", "1");
                arRun.AddUpload("claim1.837");
                arRun.AddReports(4, ".TXN");
                arRun.Run();

                AssertUploaded(arRun, "claim1.837");
                Assert.Equal(new[] { "20261201-0000000004.TXN" }, arRun.Downloaded());
                AssertFinished(arRun, true);
            }
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void ExpiredPasswordIsChanged(string sTransmitMode)
        {
            // The portal's user list marks pw1 as expired, so logging in forces a change to the
            // new password pw2.
            using (AgentRun arRun = new AgentRun("demo pw1 expired"))
            {
                arRun.WriteStartup(sTransmitMode, "0");
                arRun.Run();

                Assert.Contains("<PasswordChange>pw2</PasswordChange>", arRun.Read("WebEcsStatus.ccs"));
                // The portal's user file must now hold the new password, which proves the change
                // reached the server and was not only reported.
                Assert.Equal("demo pw2", File.ReadAllText(Path.Combine(arRun.sData, "users.txt")).Trim());
                AssertFinished(arRun, true);
            }
        }

        /// <summary>
        /// In the first row the password is wrong; in the second "wrong" is the right password, but
        /// the account is disabled. Both rows must give error code 5.
        /// </summary>
        [Theory]
        [InlineData("demo pw1", "Login failed, username and/or password is invalid")]
        [InlineData("demo wrong disabled", "Login failed, user account has been disabled")]
        public void RefusedLoginIsAnError(string sUsers, string sError)
        {
            using (AgentRun arRun = new AgentRun(sUsers))
            {
                arRun.WriteStartup("1", "1", "wrong");
                arRun.Run();

                Assert.Contains("<ErrorCode>5</ErrorCode><ErrorMessage>" + sError, arRun.Read("WebEcsError.ccs"));
                AssertFinished(arRun, false);
            }
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void UnretrievedSiteIsAnErrorNamingTheUrl(string sTransmitMode)
        {
            using (AgentRun arRun = new AgentRun())
            {
                // A proxy's error page, served to every request.
                TcpListener tlProxy = new TcpListener(IPAddress.Loopback, 0);
                // Port 0 lets the OS pick a free port, and the URL is built from the port it
                // chose.
                tlProxy.Start();
                string sPage = "http://127.0.0.1:" + ((IPEndPoint)tlProxy.LocalEndpoint).Port + "/gone.html";
                new Thread(delegate()
                {
                    // The status is 200, so the agent can only detect the failure from the page
                    // text.
                    byte[] abPage = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\n\r\n<html><body>The requested URL could not be retrieved</body></html>");
                    try
                    {
                        while (true)
                        {
                            using (TcpClient tcClient = tlProxy.AcceptTcpClient())
                            {
                                // One read takes the request. HTTP/1.0 with a closed connection
                                // marks the end of the body, so no Content-Length is needed.
                                tcClient.GetStream().Read(new byte[8192], 0, 8192);
                                tcClient.GetStream().Write(abPage, 0, abPage.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
                // Pointing ProductionUrl at the local listener makes every page request get the
                // error page.
                File.WriteAllText(arRun.Ecs("MedicaidPa\\MedicaidPaScript.ccs"), "<?xml version=\"1.0\"?>\n<MedicaidPaScript><ProductionUrl>" + sPage
                    + "</ProductionUrl></MedicaidPaScript>");
                arRun.WriteStartup(sTransmitMode, "0");
                Process pAgent = arRun.Start();
                // Polls for up to 120 × 500 ms = 60 s, stopping early on exit or once the error is
                // written.
                for (int i = 0; (i < 120) && !pAgent.HasExited && !arRun.Read("WebEcsError.ccs").Contains("Cannot access"); i++)
                {
                    Thread.Sleep(500);
                }
                // The viewer stays open on the error page until the billing software aborts it.
                File.WriteAllText(arRun.Ecs("WebEcsAbort.ccs"), "");

                Assert.True(pAgent.WaitForExit(20000));
                tlProxy.Stop();
                // Code 3 names the exact URL that could not be retrieved.
                Assert.Contains("<ErrorCode>3</ErrorCode><ErrorMessage>Cannot access '" + sPage + "' !", arRun.Read("WebEcsError.ccs"));
            }
        }

        [Fact]
        public void UserAbortEndsTheAgent()
        {
            using (AgentRun arRun = new AgentRun())
            {
                arRun.WriteStartup("2", "0", "wrong");
                Process pAgent = arRun.Start();
                // A wrong password makes the agent report "Cannot login" and then wait rather than
                // exit.
                for (int i = 0; (i < 120) && !arRun.Read("WebEcsCapture.ccs").Contains("Cannot login"); i++)
                {
                    Thread.Sleep(500);
                }
                Assert.False(pAgent.HasExited);
                File.WriteAllText(arRun.Ecs("WebEcsAbort.ccs"), "");

                Assert.True(pAgent.WaitForExit(20000));
                // The agent deletes the abort file it acts on and still writes the done file.
                Assert.False(File.Exists(arRun.Ecs("WebEcsAbort.ccs")));
                Assert.True(File.Exists(arRun.Ecs("WebEcsDone.ccs")));
            }
        }

        [Fact]
        public void NoWaitAndViewOptionsStillUpload()
        {
            using (AgentRun arRun = new AgentRun())
            {
                arRun.WriteStartup("1", "0");
                arRun.AddUpload("claim1.837");
                // The extra switches must not stop the upload path.
                arRun.Run("/NOWAIT", "/view");

                AssertUploaded(arRun, "claim1.837");
                AssertFinished(arRun, true);
            }
        }

        [Fact]
        public void ReloginFromTheLoginPageAfterLogout()
        {
            using (AgentRun arRun = new AgentRun())
            {
                arRun.WriteStartup("1", "1");
                // This drives the agent class directly inside the run's folder. Its constructor
                // lands on the login page, and ReloginToWebsite must return true and reach the
                // home page.
                arRun.InFolder(delegate
                {
                    MedicaidPaMain main = new MedicaidPaMain();
                    Assert.Equal("EBX Login Page", main.ieDriver.GetLocationName());
                    Assert.True(main.ReloginToWebsite());
                    Assert.Equal("EDS WebBBS - Home Page", main.ieDriver.GetLocationName());
                });
            }
        }
    }
}
