/*
 * Keeps the agent's startup settings and writes the files the practice software reads back.
 * GetStartupInformation fills the public string fields from the startup XML. The writers put
 * timestamped lines into the activity and log files, capture lines into one XML document, and
 * single-element result files for errors, status and completion. Every file write here takes the
 * static oFileLock, so agent, driver and watcher threads cannot interleave within a file.
 * XmlCaptureWriter is created by the first WriteCaptureFile and closed by a
 * WriteToNorrimexLogAndClose call; after that, capture lines are dropped. Registry values go under
 * HKEY_CURRENT_USER, and page checks go through an IeDriver.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using IeDriverNs;

namespace WebEcs
{
    /// <summary>
    /// Where a capture line goes besides the capture file.
    /// </summary>
    public enum WriteCaptureStatus
    {
        /// <summary>
        /// AppendToWholeFile writes only the capture element. The other two also append a
        /// timestamped line to LOG_FILE, and the last one also ends and closes the capture
        /// document.
        /// </summary>
        AppendToWholeFile = 0,
        WriteToNorrimexLog,
        WriteToNorrimexLogAndClose
    }

    /// <summary>
    /// Shared by the web agents: reads the startup file the practice software leaves, writes the
    /// result files it reads back, and prepares the registry for the browser.
    /// </summary>
    public class WebEcsBase
    {
        /// <summary>
        /// The activity and log files are appended to. The error, status and done files are
        /// rewritten whole by each WriteXmlFile call, so only the latest one remains.
        /// </summary>
        const string ECS_INFO_FILE = "c:\\norrimex\\ecs\\EcsInfo.ccs";
        const string ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.ccs";
        const string CAPTURE_FILE = "c:\\norrimex\\ecs\\WebEcsCapture.ccs";
        const string LOG_FILE = "c:\\norrimex\\ecs\\WebEcsLog.ccs";
        const string ERROR_FILE = "c:\\norrimex\\ecs\\WebEcsError.ccs";
        const string STATUS_FILE = "c:\\norrimex\\ecs\\WebEcsStatus.ccs";
        const string DONE_FILE = "c:\\norrimex\\ecs\\WebEcsDone.ccs";
        const string ABORT_FILE = "c:\\norrimex\\ecs\\WebEcsAbort.ccs";

        /// <summary>
        /// Both texts are searched for in the page body's visible text, not in its markup.
        /// </summary>
        const string URL_NOT_RETRIEVED_MESSAGE = "The requested URL could not be retrieved";
        const string CERTIFICATE_ERROR_LINK = "Continue to this website (not recommended).";

        /// <summary>
        /// These codes are written into the ErrorCode element of the error file.
        /// </summary>
        public const int EXCEPTION_ERROR = 2;
        public const int URL_NOT_RETRIEVED_ERROR = 3;
        public const int USER_LOGIN_ERROR = 5;
        public int PAGE_LOAD_ERROR = 4;
        public string WEB_ECS_PASSWORD_CHANGE = "PasswordChange";

        /// <summary>
        /// Each field stays empty when the startup file lacks its element or cannot be read.
        /// </summary>
        public string sUsername = "";
        public string sPassword = "";
        public string sNewPassword = "";
        public string sTransmitMode = "";
        public string sRunMode = "";
        public string sDownloadFrom = "";
        public string sDownloadThru = "";

        /// <summary>
        /// Null until the first WriteCaptureFile call. It is public so the same writer can be
        /// handed to a driver's capture log.
        /// </summary>
        public XmlTextWriter XmlCaptureWriter;
        /// <summary>
        /// Static, so it is shared by all instances and the nested watcher. C# locks are
        /// re-entrant, so WriteCaptureFile can call WriteCaptureElement while already holding it.
        /// </summary>
        static object oFileLock = new object();


        public void GetStartupInformation()
        {
            XmlTextReader xtrReader = new XmlTextReader(ECS_INFO_FILE);
            // With no resolver, no DTD or entity outside the file itself is loaded.
            xtrReader.XmlResolver = null;

            try
            {
                // Element names are matched at any depth. An unknown name is skipped, and a
                // repeated name leaves its last value.
                while (xtrReader.Read())
                {
                    if (xtrReader.IsStartElement())
                    {
                        switch (xtrReader.Name)
                        {
                            case "Username": sUsername = xtrReader.ReadString(); break;
                            case "Password": sPassword = xtrReader.ReadString(); break;
                            case "NewPassword": sNewPassword = xtrReader.ReadString(); break;
                            case "TransmitMode": sTransmitMode = xtrReader.ReadString(); break;
                            case "RunMode": sRunMode = xtrReader.ReadString(); break;
                            case "DownloadFrom": sDownloadFrom = xtrReader.ReadString(); break;
                            case "DownloadThru": sDownloadThru = xtrReader.ReadString(); break;
                        }
                    }
                }
                // Only the user name and transmit mode are logged, not the passwords.
                WriteCaptureFile("Agent startup information read for user '" + sUsername + "', transmit mode " + sTransmitMode, WriteCaptureStatus.AppendToWholeFile);
            }
            catch (System.Exception e)
            {
                // Fields read before the failure keep their values. The error goes to the
                // activity, capture and error files with EXCEPTION_ERROR.
                WriteExceptionError("Cannot read agent startup information", e);
            }
            finally
            {
                xtrReader.Close();
            }
        }


        public void WriteActivityFile(string sActivity)
        {
            lock (oFileLock)
            {
                // AppendAllText creates the file when it is absent.
                File.AppendAllText(ACTIVITY_FILE, TimeStamp() + " " + sActivity + Environment.NewLine);
            }
        }

        /// <summary>
        /// The capture file is opened anew by the first write and closed by the last one
        /// (WriteToNorrimexLogAndClose); both of those also go to the kept Norrimex log.
        /// </summary>
        public void WriteCaptureFile(string sCapture, WriteCaptureStatus wcsStatus)
        {
            lock (oFileLock)
            {
                // The first call starts a fresh document, overwriting any earlier capture file. It
                // writes the declaration and opens the root element, which stays open for later
                // lines.
                if (XmlCaptureWriter == null)
                {
                    XmlCaptureWriter = new XmlTextWriter(CAPTURE_FILE, Encoding.UTF8);
                    XmlCaptureWriter.WriteStartDocument();
                    XmlCaptureWriter.WriteWhitespace(Environment.NewLine);
                    XmlCaptureWriter.WriteStartElement("WebEcsCapture");
                    XmlCaptureWriter.WriteWhitespace(Environment.NewLine);
                }

                WriteCaptureElement(XmlCaptureWriter, sCapture);

                // For example, a WriteToNorrimexLog call adds the element to the capture file and
                // the same text, timestamped, to LOG_FILE.
                if (wcsStatus != WriteCaptureStatus.AppendToWholeFile)
                {
                    File.AppendAllText(LOG_FILE, TimeStamp() + " " + sCapture + Environment.NewLine);
                }

                // After closing, the writer stays non-null, so it is never reopened. A later
                // WriteToNorrimexLog call still reaches LOG_FILE, but its capture element is
                // dropped.
                if ((wcsStatus == WriteCaptureStatus.WriteToNorrimexLogAndClose) && (XmlCaptureWriter.WriteState != WriteState.Closed))
                {
                    // WriteEndDocument closes the root element left open at creation.
                    XmlCaptureWriter.WriteEndDocument();
                    XmlCaptureWriter.Close();
                }
            }
        }

        /// <summary>
        /// One capture line, flushed at once; the drivers write through here too. A closed capture
        /// log takes no more lines.
        /// </summary>
        public static void WriteCaptureElement(XmlTextWriter xtwCapture, string sCapture)
        {
            lock (oFileLock)
            {
                // Handles a driver whose capture log was never set, and any line after the final
                // close.
                if ((xtwCapture != null) && (xtwCapture.WriteState != WriteState.Closed))
                {
                    xtwCapture.WriteElementString("Capture", sCapture);
                    xtwCapture.WriteWhitespace(Environment.NewLine);
                    // Flushing each line keeps it on disk even when the process ends through
                    // Environment.Exit.
                    xtwCapture.Flush();
                }
            }
        }

        public void WriteErrorFile(string sError, int iErrorCode)
        {
            WriteXmlFile(ERROR_FILE, "WebEcsError", "ErrorCode", iErrorCode.ToString(), "ErrorMessage", sError);
        }

        public void WriteExceptionError(string sError, System.Exception e)
        {
            // The same text goes to the activity, capture and error files.
            WriteActivityFile(sError + ": " + e.Message);
            WriteCaptureFile(sError + ": " + e.Message, WriteCaptureStatus.AppendToWholeFile);
            WriteErrorFile(sError + ": " + e.Message, EXCEPTION_ERROR);
        }

        public void WriteStatusFile(string sStatus, string sValue)
        {
            // The status name becomes the root element. For example, WriteStatusFile("Progress",
            // "3") writes <Progress>3</Progress>.
            WriteXmlFile(STATUS_FILE, sStatus, null, sValue, null, null);
        }

        public void WriteDoneFile()
        {
            WriteXmlFile(DONE_FILE, "WebEcsDone", null, TimeStamp(), null, null);
        }

        static string TimeStamp()
        {
            // The invariant culture keeps the slashes and the 24-hour clock whatever the machine's
            // locale.
            return DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a result file of one root element holding either its text or two child elements.
        /// </summary>
        void WriteXmlFile(string sFile, string sRoot, string sName1, string sValue1, string sName2, string sValue2)
        {
            lock (oFileLock)
            {
                // No XML declaration is written, only the root element.
                XmlTextWriter xtwWriter = new XmlTextWriter(sFile, Encoding.UTF8);
                xtwWriter.WriteStartElement(sRoot);
                if (sName1 == null)
                {
                    // For example, WriteErrorFile("x", 3) yields
                    // <WebEcsError><ErrorCode>3</ErrorCode><ErrorMessage>x</ErrorMessage></WebEcsError>.
                    xtwWriter.WriteString(sValue1);
                }
                else
                {
                    xtwWriter.WriteElementString(sName1, sValue1);
                    xtwWriter.WriteElementString(sName2, sValue2);
                }
                xtwWriter.WriteEndElement();
                xtwWriter.Close();
            }
        }


        public bool CheckIfDoingUpload(string sMode)
        {
            // Mode "0" counts as both upload and download, "1" as upload only, "2" as download
            // only and "4" as remittance. A null mode throws.
            return sMode.Equals("0") || sMode.Equals("1");
        }

        public bool CheckIfDoingDownload(string sMode)
        {
            return sMode.Equals("0") || sMode.Equals("2");
        }

        public bool CheckIfDoingRemittance(string sMode)
        {
            return sMode.Equals("4");
        }

        public bool CheckIfDoNotWaitForPage()
        {
            return CheckForCommandLineOption("/nowait");
        }

        public bool CheckIfUsingViewMode()
        {
            return CheckForCommandLineOption("/view");
        }

        bool CheckForCommandLineOption(string sOption)
        {
            // The first argument is the program path. Matching is whole-argument and
            // case-insensitive, so "/NoWait" matches but "/nowait:1" does not.
            foreach (string sArgument in Environment.GetCommandLineArgs())
            {
                if (sArgument.Equals(sOption, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }


        public void InitializeOsSpecifics()
        {
            try
            {
                WriteActivityFile("Operating system " + Environment.OSVersion.VersionString);

                string sLocalIp = "";
                // The first IPv4 address is taken. When there is none, an empty address is logged.
                foreach (IPAddress ipAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        sLocalIp = ipAddress.ToString();
                        break;
                    }
                }
                WriteActivityFile("Local IP address " + sLocalIp);
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Cannot read operating system information", e);
            }
        }

        public void SetDownloadDirectoryInRegistry(string sDownloadDirectory)
        {
            SetRegistryValue("Software\\Microsoft\\Internet Explorer", "Download Directory", sDownloadDirectory);
        }

        public void SetWebsiteAsTrustedSiteInRegistry(string sHost, string sDomain)
        {
            // The host is a subkey of the domain. The integer is stored as a DWORD, and zone 2 is
            // Internet Explorer's Trusted Sites zone for https.
            SetRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\" + sDomain + "\\" + sHost, "https", 2);
        }

        public void DisableIePopupBlocker()
        {
            SetRegistryValue("Software\\Microsoft\\Internet Explorer\\New Windows", "PopupMgr", "no");
        }

        void SetRegistryValue(string sKey, string sName, object oValue)
        {
            try
            {
                WriteCaptureFile("Setting registry value HKEY_CURRENT_USER\\" + sKey + " '" + sName + "' to '" + oValue + "'", WriteCaptureStatus.AppendToWholeFile);
                // CreateSubKey opens the key or creates every missing level of the path.
                RegistryKey rkKey = Registry.CurrentUser.CreateSubKey(sKey);
                // A failure is logged as an exception error and is not rethrown.
                rkKey.SetValue(sName, oValue);
                rkKey.Close();
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Cannot set registry value '" + sName + "'", e);
            }
        }


        public bool CheckForUrlNotRetrievedError(IeDriver ieDriver, string sUrl)
        {
            if (ieDriver.CheckPageForMessage(URL_NOT_RETRIEVED_MESSAGE))
            {
                WriteActivityFile("The URL could not be retrieved!");
                WriteCaptureFile("The URL could not be retrieved", WriteCaptureStatus.AppendToWholeFile);
                // The error file names the URL, while the activity and capture lines do not.
                WriteErrorFile("Cannot access '" + sUrl + "' !", URL_NOT_RETRIEVED_ERROR);
                return true;
            }
            return false;
        }

        public void CheckForIe7SecurityCertificateError(IeDriver ieDriver)
        {
            if (ieDriver.CheckPageForMessage(CERTIFICATE_ERROR_LINK))
            {
                WriteCaptureFile("Security certificate warning, clicking '" + CERTIFICATE_ERROR_LINK + "'", WriteCaptureStatus.AppendToWholeFile);
                // If the text is in the body but is not link text, ClickLink logs it as not found.
                ieDriver.ClickLink(CERTIFICATE_ERROR_LINK);
            }
        }

        /// <summary>
        /// Adds every date from sFrom through sThru, iDays apart, as MM/dd/yyyy. A missing or
        /// unreadable end date counts as today.
        /// </summary>
        public void GenerateDownloadDateRange(string sFrom, string sThru, ArrayList alDateRange, int iDays)
        {
            // An unreadable start date throws FormatException to the caller, since it is not
            // caught here.
            DateTime dtFrom = DateTime.ParseExact(sFrom, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            DateTime dtThru;
            if (!DateTime.TryParseExact(sThru, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtThru))
            {
                dtThru = DateTime.Today;
            }

            // If the start is after the end, nothing is added. For example, with iDays 7 and an
            // end 9 days after the start, it adds the start and the day 7 days later.
            for (DateTime dtDate = dtFrom; dtDate <= dtThru; dtDate = dtDate.AddDays(iDays))
            {
                alDateRange.Add(dtDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            }
        }


        /// <summary>
        /// Watches, once a second, for the abort file the practice software writes when the user
        /// asks to stop; then ends the agent with its done file.
        /// </summary>
        public class CheckForUserAbort
        {
            WebEcsBase webEcsBase;

            /// <summary>
            /// Only the WebEcsBase is kept. As a background thread, the watcher does not keep the
            /// process alive.
            /// </summary>
            public CheckForUserAbort(WebEcsBase webEcsBaseIn, IeDriver ieDriverIn)
            {
                webEcsBase = webEcsBaseIn;
                Thread tWatcher = new Thread(new ThreadStart(WatchForAbortFile));
                tWatcher.IsBackground = true;
                tWatcher.Start();
            }

            void WatchForAbortFile()
            {
                while (!File.Exists(ABORT_FILE))
                {
                    Thread.Sleep(1000);
                }

                // Deleting the abort file first means the next run does not abort at once.
                File.Delete(ABORT_FILE);
                webEcsBase.WriteActivityFile("Medicaid PA Web ECS aborted by user");
                // This closes the capture document and logs the abort, then writes the done file
                // before exiting.
                webEcsBase.WriteCaptureFile("Medicaid PA Web Agent aborted by user", WriteCaptureStatus.WriteToNorrimexLogAndClose);
                webEcsBase.WriteDoneFile();
                // Exit code 0 ends the process at once, including foreground threads.
                Environment.Exit(0);
            }
        }
    }
}
