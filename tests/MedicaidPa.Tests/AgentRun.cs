using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WebBbsStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MedicaidPa.Tests
{
    // A fresh folder standing for C: with the WebBBS stand-in serving its own data folder, where
    // the agent is started as the billing software starts it.
    public class AgentRun : IDisposable
    {
        public static readonly string sAgent = Path.Combine(Path.GetDirectoryName(typeof(AgentRun).Assembly.Location), "MedicaidPa.exe");
        public readonly string sFolder = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        public readonly string sData;
        public readonly string sBase;
        readonly WebBbsServer wbsServer;

        public AgentRun(string sUsers = "demo pw1")
        {
            sData = Path.Combine(sFolder, "WebBbsData");
            Directory.CreateDirectory(Path.Combine(sData, "reports"));
            File.WriteAllText(Path.Combine(sData, "users.txt"), sUsers + "\n");
            TcpListener tlFree = new TcpListener(IPAddress.Loopback, 0);
            tlFree.Start();
            int iPort = ((IPEndPoint)tlFree.LocalEndpoint).Port;
            tlFree.Stop();
            sBase = "http://127.0.0.1:" + iPort + "/";
            wbsServer = new WebBbsServer(iPort, sData);
            wbsServer.Start();
            File.WriteAllText(Ecs("MedicaidPa\\MedicaidPaScript.ccs"), "<?xml version=\"1.0\"?>\n<MedicaidPaScript><TestingUrl>" + sBase
                + "test/</TestingUrl><ProductionUrl>" + sBase + "</ProductionUrl></MedicaidPaScript>");
        }

        public void Dispose()
        {
            wbsServer.Stop();
            Directory.Delete(sFolder, true);
        }

        public string Ecs(string sName)
        {
            return Path.Combine(sFolder, "c:\\norrimex\\ecs\\" + sName);
        }

        public string Read(string sName)
        {
            return File.Exists(Ecs(sName)) ? File.ReadAllText(Ecs(sName)) : "";
        }

        public static string Day(int iDaysAgo)
        {
            return DateTime.Today.AddDays(-iDaysAgo).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        public void WriteStartup(string sTransmitMode, string sRunMode, string sPassword = "pw1")
        {
            File.WriteAllText(Ecs("EcsInfo.ccs"), "<?xml version=\"1.0\"?>\n<EcsInfo><Username>demo</Username><Password>" + sPassword
                + "</Password><NewPassword>pw2</NewPassword><TransmitMode>" + sTransmitMode + "</TransmitMode><RunMode>" + sRunMode
                + "</RunMode><DownloadFrom>" + Day(5) + "</DownloadFrom><DownloadThru>" + Day(1) + "</DownloadThru></EcsInfo>");
        }

        // Report files are named as the portal names them and dated iDaysAgo.
        public void AddReports(int iDaysAgo, params string[] asTypes)
        {
            foreach (string sType in asTypes)
            {
                // For example, iDaysAgo 3 with ".997" gives "20261201-0000000003.997"; the date
                // prefix stays fixed, so only the file time set in AddReport carries the age.
                AddReport("20261201-00000000" + iDaysAgo.ToString("D2") + sType, iDaysAgo);
            }
        }

        public void AddReport(string sName, int iDaysAgo)
        {
            string sReport = Path.Combine(sData, "reports", sName);
            File.WriteAllText(sReport, "report " + sName + " of " + Day(iDaysAgo));
            File.SetLastWriteTime(sReport, DateTime.Today.AddDays(-iDaysAgo).AddHours(12));
        }

        public string[] Downloaded()
        {
            // Each downloaded file must equal the data folder's report of the same name, and a
            // file with no such report makes ReadAllText throw. The names come back sorted
            // ordinally so they can be compared with a fixed array.
            string[] asFiles = Directory.GetFiles(Ecs("MedicaidPa\\Download\\"));
            for (int i = 0; i < asFiles.Length; i++)
            {
                Assert.Equal(File.ReadAllText(Path.Combine(sData, "reports", Path.GetFileName(asFiles[i]))), File.ReadAllText(asFiles[i]));
                asFiles[i] = Path.GetFileName(asFiles[i]);
            }
            Array.Sort(asFiles, StringComparer.Ordinal);
            return asFiles;
        }

        public void AddUpload(string sName)
        {
            Directory.CreateDirectory(Ecs("MedicaidPa\\Upload\\"));
            File.WriteAllText(Path.Combine(Ecs("MedicaidPa\\Upload\\"), sName), "ISA*" + sName);
        }

        public Process Start(params string[] asOptions)
        {
            // Options are joined with spaces and not quoted, so none may contain a space.
            ProcessStartInfo psiAgent = new ProcessStartInfo("mono", "\"" + sAgent + "\" " + string.Join(" ", asOptions));
            psiAgent.WorkingDirectory = sFolder;
            psiAgent.UseShellExecute = false;
            return Process.Start(psiAgent);
        }

        public void Run(params string[] asOptions)
        {
            Process pAgent = Start(asOptions);
            // 180000 ms is three minutes; an agent still running then is killed, and the failure
            // message carries its capture file.
            if (!pAgent.WaitForExit(180000))
            {
                pAgent.Kill();
                Assert.Fail("agent did not end; capture: " + Read("WebEcsCapture.ccs"));
            }
        }

        // Runs an action inside the folder, as the agent's own process would.
        public void InFolder(Action aWork)
        {
            string sBefore = Environment.CurrentDirectory;
            Environment.CurrentDirectory = sFolder;
            try
            {
                aWork();
            }
            finally
            {
                Environment.CurrentDirectory = sBefore;
            }
        }
    }
}
