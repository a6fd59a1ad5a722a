using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using OpenQA.Selenium;
using IeDriverNs;

namespace WebDriverNs
{
    /// <summary>
    /// The viewer's driver. Its navigating calls return at once; the WebBrowser control it hands
    /// out raises DocumentCompleted on the UI thread once the browser has loaded the page, so the
    /// viewer's handler chain runs on those events.
    /// </summary>
    public class WebDriver : IeDriver
    {
        WebDriverBrowser webDriverBrowser = new WebDriverBrowser();
        System.Windows.Forms.Timer tmrDocument = new System.Windows.Forms.Timer();
        DateTime dtNavigated;
        bool bDocumentPending = false;

        public WebDriver()
        {
            tmrDocument.Interval = 250;
            tmrDocument.Tick += new EventHandler(tmrDocument_Tick);
            tmrDocument.Start();
        }

        public WebBrowser GetWebBrowser()
        {
            return webDriverBrowser;
        }

        public void NavigateToUrl(string sUrl)
        {
            NavigateToUrl(sUrl, false);
            ExpectDocument();
        }

        public void ClickButton(string sName)
        {
            ClickButton(sName, false);
            ExpectDocument();
        }

        public void ClickUnknownButtonWithValue(string sValue)
        {
            ClickUnknownButtonWithValue(sValue, false);
            ExpectDocument();
        }

        public void ExecuteJavaScript(string sJavaScript)
        {
            ExecuteJavaScript(sJavaScript, false);
            ExpectDocument();
        }

        /// <summary>
        /// Searches the whole page source, title included.
        /// </summary>
        public bool CheckPageForError(string sError)
        {
            return iwdBrowser.PageSource.Contains(sError);
        }

        /// <summary>
        /// Adds the link text of every shown table row whose link ends with a wanted file type and
        /// that has a cell holding a date of the range. Hidden rows are not read.
        /// </summary>
        public void GetFileNamesByTableAndRange(ArrayList alFileNames, ArrayList alFileTypes, ArrayList alDateRange)
        {
            foreach (IWebElement iweRow in iwdBrowser.FindElements(By.CssSelector("table tr")))
            {
                ReadOnlyCollection<IWebElement> roLinks = iweRow.FindElements(By.TagName("a"));
                if ((roLinks.Count == 0) || !iweRow.Displayed)
                {
                    continue;
                }

                string sFileName = roLinks[0].Text.Trim();
                bool bTypeWanted = false;
                bool bDateWanted = false;
                foreach (string sFileType in alFileTypes)
                {
                    bTypeWanted |= sFileName.EndsWith(sFileType, StringComparison.OrdinalIgnoreCase);
                }
                foreach (IWebElement iweCell in iweRow.FindElements(By.TagName("td")))
                {
                    bDateWanted |= alDateRange.Contains(iweCell.Text.Trim());
                }

                if (bTypeWanted && bDateWanted)
                {
                    WriteCapture("Found file '" + sFileName + "' for downloading");
                    alFileNames.Add(sFileName);
                }
            }
        }

        void ExpectDocument()
        {
            dtNavigated = DateTime.Now;
            bDocumentPending = true;
        }

        void tmrDocument_Tick(object sender, EventArgs e)
        {
            if (bDocumentPending && PageLoaded(dtNavigated))
            {
                bDocumentPending = false;
                webDriverBrowser.RaiseDocumentCompleted(new Uri(iwdBrowser.Url));
            }
        }
    }

    /// <summary>
    /// The viewer's browser control; the page itself shows in the driver's browser window.
    /// </summary>
    public class WebDriverBrowser : WebBrowser
    {
        public void RaiseDocumentCompleted(Uri uriDocument)
        {
            OnDocumentCompleted(new WebBrowserDocumentCompletedEventArgs(uriDocument));
        }
    }
}
