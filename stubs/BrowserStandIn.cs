// Stand-in for Internet Explorer and the WebBrowser control's engine, which these machines lack:
// it hands the agent's drivers Debian's Chromium, driven through its chromedriver.
using System;
using System.IO;
using Microsoft.Win32;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;

namespace IeDriverNs
{
    public static class BrowserStandIn
    {
        /// <summary>
        /// Starts Chromium on a fresh profile, saving downloads without asking to IE's "Download
        /// Directory"; the browser quits when the process exits.
        /// </summary>
        public static IWebDriver StartBrowser()
        {
            string sProfile = Path.Combine(Path.GetTempPath(), "MedicaidPaBrowser-" + Guid.NewGuid().ToString("N"));
            string sDownloadDirectory = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer", "Download Directory", null);

            ChromeOptions coOptions = new ChromeOptions();
            coOptions.BinaryLocation = "/usr/bin/chromium";
            coOptions.AddArguments("--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update",
                                   "--disable-sync", "--no-first-run", "--user-data-dir=" + sProfile);
            coOptions.AddUserProfilePreference("download.default_directory", Path.GetFullPath(sDownloadDirectory ?? "."));
            coOptions.AddUserProfilePreference("download.prompt_for_download", false);

            ChromeDriverService cdsService = ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver");
            cdsService.SuppressInitialDiagnosticInformation = true;
            cdsService.HideCommandPromptWindow = true;

            IWebDriver iwdBrowser = new ChromeDriver(cdsService, coOptions);
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                iwdBrowser.Quit();
                Directory.Delete(sProfile, true);
            };
            return iwdBrowser;
        }
    }
}
