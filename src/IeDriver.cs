using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using System.Xml;
using OpenQA.Selenium;
using WebEcs;

namespace IeDriverNs
{
    /// <summary>
    /// Drives the browser window for the agent: finds page elements by name (then id), fills and
    /// clicks them, runs the site's scripts and looks through the browser's other windows. An
    /// element that is not on the page is written to the capture log and the call returns.
    /// </summary>
    public class IeDriver
    {
        protected IWebDriver iwdBrowser;
        protected XmlTextWriter xmlCaptureLog;
        string sMainWindow;

        public IeDriver()
        {
            iwdBrowser = BrowserStandIn.StartBrowser();
            sMainWindow = iwdBrowser.CurrentWindowHandle;
        }

        public void InitializeCaptureLog(XmlTextWriter xmlCaptureLogIn)
        {
            xmlCaptureLog = xmlCaptureLogIn;
        }

        public void MakeVisible(bool bVisible)
        {
            iwdBrowser.Manage().Window.Position = bVisible ? new Point(0, 0) : new Point(-32000, -32000);
        }

        /// <summary>
        /// Without waiting, the load is only started and the call returns at once.
        /// </summary>
        public void NavigateToUrl(string sUrl, bool bWaitForPage)
        {
            if (bWaitForPage)
            {
                iwdBrowser.Navigate().GoToUrl(sUrl);
            }
            else
            {
                MarkPage();
                RunScript("window.location.href = arguments[0];", sUrl);
            }
        }

        public string GetLocationName()
        {
            string sTitle = iwdBrowser.Title;
            return (sTitle.Length > 0) ? sTitle : iwdBrowser.Url;
        }

        public bool CheckPageForMessage(string sMessage)
        {
            ReadOnlyCollection<IWebElement> roBody = iwdBrowser.FindElements(By.TagName("body"));
            return (roBody.Count > 0) && roBody[0].Text.Contains(sMessage);
        }

        public void SetEditBoxValue(string sName, string sValue)
        {
            IWebElement iweEditBox = FindElementByName(sName);
            if (iweEditBox != null)
            {
                iweEditBox.Clear();
                iweEditBox.SendKeys(sValue);
            }
        }

        /// <summary>
        /// A file box takes the file name typed in, as its chooser would fill it.
        /// </summary>
        public void ClickAndSetEditBox(string sName, string sValue)
        {
            IWebElement iweEditBox = FindElementByName(sName);
            if (iweEditBox != null)
            {
                iweEditBox.SendKeys(sValue);
            }
        }

        public void ClickButton(string sName, bool bWaitForPage)
        {
            IWebElement iweButton = FindElementByName(sName);
            if (iweButton != null)
            {
                ClickAndWait(iweButton, bWaitForPage);
            }
        }

        /// <summary>
        /// Clicks the input, button or link whose value, onclick or href is sValue.
        /// </summary>
        public void ClickUnknownButtonWithValue(string sValue, bool bWaitForPage)
        {
            foreach (IWebElement iweButton in iwdBrowser.FindElements(By.CssSelector("input, button, a")))
            {
                if (sValue.Equals(iweButton.GetAttribute("value")) ||
                    sValue.Equals(iweButton.GetAttribute("onclick")) ||
                    sValue.Equals(iweButton.GetAttribute("href")))
                {
                    ClickAndWait(iweButton, bWaitForPage);
                    return;
                }
            }
            WriteCapture("Button with value '" + sValue + "' not found on page " + GetLocationName());
        }

        public void ClickLink(string sLinkText)
        {
            ReadOnlyCollection<IWebElement> roLinks = iwdBrowser.FindElements(By.LinkText(sLinkText));
            if (roLinks.Count > 0)
            {
                roLinks[0].Click();
            }
            else
            {
                WriteCapture("Link '" + sLinkText + "' not found on page " + GetLocationName());
            }
        }

        public void ExecuteJavaScript(string sJavaScript, bool bWaitForPage)
        {
            MarkPage();
            RunScript(sJavaScript.StartsWith("javascript:") ? sJavaScript.Substring(11) : sJavaScript);
            WaitForPage(bWaitForPage);
        }


        public bool CheckForAndCloseNewIeWindow(string sTitle)
        {
            return FindOtherWindow(sTitle, null, true);
        }

        public bool CheckForAndCloseNewIeWindowByTitleAndMessage(string sTitle, string sMessage)
        {
            return FindOtherWindow(sTitle, sMessage, true);
        }

        public bool LookForIeWindowByTitle(string sTitle)
        {
            return FindOtherWindow(sTitle, null, false);
        }

        /// <summary>
        /// Looks through the browser's other windows for one titled sTitle (or at that URL) that
        /// shows sMessage, if given, and closes it if asked. The main window is current again after.
        /// </summary>
        bool FindOtherWindow(string sTitle, string sMessage, bool bClose)
        {
            bool bFound = false;
            foreach (string sWindow in iwdBrowser.WindowHandles)
            {
                if (sWindow != sMainWindow)
                {
                    iwdBrowser.SwitchTo().Window(sWindow);
                    if (sTitle.Equals(GetLocationName()) && ((sMessage == null) || CheckPageForMessage(sMessage)))
                    {
                        bFound = true;
                        if (bClose)
                        {
                            iwdBrowser.Close();
                        }
                        break;
                    }
                }
            }
            iwdBrowser.SwitchTo().Window(sMainWindow);
            return bFound;
        }


        IWebElement FindElementByName(string sName)
        {
            ReadOnlyCollection<IWebElement> roElements = iwdBrowser.FindElements(By.Name(sName));
            if (roElements.Count == 0)
            {
                roElements = iwdBrowser.FindElements(By.Id(sName));
            }
            if (roElements.Count == 0)
            {
                WriteCapture("Element '" + sName + "' not found on page " + GetLocationName());
                return null;
            }
            return roElements[0];
        }

        void ClickAndWait(IWebElement iweElement, bool bWaitForPage)
        {
            MarkPage();
            iweElement.Click();
            WaitForPage(bWaitForPage);
        }

        protected object RunScript(string sScript, params object[] aoArguments)
        {
            return ((IJavaScriptExecutor)iwdBrowser).ExecuteScript(sScript, aoArguments);
        }

        /// <summary>
        /// Marks the page before a navigating call, so a new page can be told from the old one.
        /// </summary>
        protected void MarkPage()
        {
            RunScript("window.ecsOldPage = true;");
        }

        /// <summary>
        /// True once a new page has loaded since the mark, or once the marked page has stood for
        /// three seconds with no new one coming (the call opened another window or none).
        /// </summary>
        protected bool PageLoaded(DateTime dtMarked)
        {
            try
            {
                string sState = (string)RunScript("return (window.ecsOldPage ? 'old' : 'new') + document.readyState;");
                return sState.Equals("newcomplete") || (sState.Equals("oldcomplete") && (DateTime.Now > dtMarked.AddSeconds(3)));
            }
            catch (WebDriverException)
            {
                return false;
            }
        }

        void WaitForPage(bool bWaitForPage)
        {
            DateTime dtMarked = DateTime.Now;
            while (bWaitForPage && !PageLoaded(dtMarked) && (DateTime.Now < dtMarked.AddSeconds(60)))
            {
                Thread.Sleep(200);
            }
        }

        protected void WriteCapture(string sCapture)
        {
            WebEcsBase.WriteCaptureElement(xmlCaptureLog, sCapture);
        }
    }
}
