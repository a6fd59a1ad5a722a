/*
 * Drives a hosted web browser through a fixed sequence: open the site, log in, change the password
 * when asked, open the file retrieval page, download each listed report, then log out and dispose
 * the form. Each step is a DocumentCompleted handler that checks the loaded page, detaches itself
 * once the check passes, starts the next navigation and attaches the handler for the page that
 * follows. Two worker threads press the form's own Login, Download and Exit buttons through the
 * AutoDialog helper, so the work each press triggers runs in the form's click handlers. Page
 * settings, logging, run mode and the values shared between threads all come from the
 * MedicaidPaMain object passed in.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using WebEcs;
using WebDriverNs;
using IeDriverNs;
using AutoDialog;

namespace WebEcs
{
	/// <summary>
	/// A form whose only sizable control is the browser taken from main.webDriver; its three
	/// buttons are 5 by 5 pixels and are the targets the worker threads press by their text.
	/// </summary>
	public class WebViewer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Disposed in Dispose when not null; InitializeComponent never assigns it, so it stays
        /// null in the shown code.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Not created by this form: the constructor takes it from main.webDriver, so the driver
        /// and this form act on the same control.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser;
        /// <summary>
        /// Pressed by AutoDownload once per file name; its click runs DownloadNextFile.
        /// </summary>
        private System.Windows.Forms.Button downloadButton;
        /// <summary>
        /// Pressed by AutoDownload after the last name; its click stops both modal dialog helpers
        /// and starts logout.
        /// </summary>
        private System.Windows.Forms.Button exitButton;
        /// <summary>
        /// Pressed by AutoLogin after the main page loads; its click fills the login form and
        /// attaches the login page handler.
        /// </summary>
        private System.Windows.Forms.Button loginButton;

        /// <summary>
        /// Source of the driver, page script settings, credentials, run mode, log writers and the
        /// fields shared with the worker threads.
        /// </summary>
        private MedicaidPaMain main;
        /// <summary>
        /// Holds the URL chosen by NavigateToWebsite so NavigatedToWebsite can name it in its error
        /// file entry.
        /// </summary>
        public string sUrlAccess = "";
        /// <summary>
        /// Started by the main page handler with main as argument. AutoLogin is static because a
        /// field initializer cannot refer to instance members. A Thread object can be started only
        /// once, so this login step can run once per form instance.
        /// </summary>
        private Thread tAutoLogin = new Thread(new ParameterizedThreadStart(AutoLogin));
        /// <summary>
        /// Helper built in the constructor for the dialog titled sDialogTitle1, paired with the
        /// button text Download.
        /// </summary>
        private AutoDialog.AutoModalDialog autoIeModalDialog1;
        /// <summary>
        /// Helper for the second dialog title, paired with YES in remittance mode and NO otherwise.
        /// </summary>
        private AutoDialog.AutoModalDialog autoIeModalDialog2;
        /// <summary>
        /// Started by DownloadFiles with main as argument; like tAutoLogin, it can be started only
        /// once per form instance.
        /// </summary>
        private Thread tAutoDownload = new Thread(new ParameterizedThreadStart(AutoDownload));

        public WebViewer(MedicaidPaMain mainIn)
        {
            main = mainIn;
            // The browser must come from the driver before InitializeComponent, which sets its
            // docking, size and name and adds it to Controls but never creates it; with the order
            // swapped those lines would hit a null field.
            webBrowser = main.webDriver.GetWebBrowser();

			InitializeComponent();
            webBrowser.Visible = true;

            // Each of these handlers runs when a worker thread presses the matching button: Login
            // from AutoLogin, Download and Exit from AutoDownload.
            this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);

            string sDialogTitle1 = "";
            string sDialogTitle2 = "";
            string sZipOptionButton = "NO";

            // Run mode "1" selects the testing values everywhere in this class; any other value
            // selects the production ones.
            if (main.sRunMode.Equals("1"))
            {
                sDialogTitle1 = main.webScript.sTestingFileOptionTitle;
                sDialogTitle2 = main.webScript.sTestingZipOptionTitle;
            }
            else
            {
                sDialogTitle1 = main.webScript.sSelectFileOptionTitle;
                sDialogTitle2 = main.webScript.sSelectZipOptionTitle;
            }

            // Remittance mode changes only the answer given to the second dialog, from NO to YES.
            if (main.CheckIfDoingRemittance(main.sTransmitMode)) 
            {
                sZipOptionButton = "YES";
            }

            // Both helpers get the same two executable names, the dialog title to watch for and
            // the button text to press.
            autoIeModalDialog1 = new AutoModalDialog(main, main.webDriver, "MedicaidPa.exe", "MedicaidPa.vshost.exe", sDialogTitle1, "Download");
            autoIeModalDialog2 = new AutoModalDialog(main, main.webDriver, "MedicaidPa.exe", "MedicaidPa.vshost.exe", sDialogTitle2, sZipOptionButton);

            // Attached before NavigateToWebsite starts the first load; this handler is where the
            // login chain begins.
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_MainPage);

            NavigateToWebsite();
        }

        /// <summary>
        /// Runs on tAutoLogin. It waits 3000 ms, then asks the AutoDialog helper to press Login in
        /// the window titled WebViewer, which is this form's Text, so loginButton_Click performs
        /// the actual login.
        /// </summary>
        public static void AutoLogin(Object oObject)
        {
            MedicaidPaMain main = (MedicaidPaMain)oObject;
            AutoDialog.AutoDialog autoIe = new AutoDialog.AutoDialog(main, null);
            Thread.Sleep(3000);

            autoIe.AutomateDialogButtonEx("WebViewer", "Login");
        }

        private void loginButton_Click(object sender, System.EventArgs e)
        {
            LoginToWebsite();
            // Attached after the login click; from then on it judges every document that completes
            // until one of its checks passes.
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_LoginPage);
        }

        private void downloadButton_Click(object sender, System.EventArgs e)
        {
            DownloadNextFile();
        }

        private void exitButton_Click(object sender, System.EventArgs e)
        {
            // Both modal dialog helpers are stopped first; the form itself is disposed later by
            // the logout handler that LogOutFromWebsite attaches.
            autoIeModalDialog1.Stop();
            autoIeModalDialog2.Stop();

            LogOutFromWebsite();
        }

        /// <summary>
        /// Stays attached while NavigatedToWebsite fails, writing an error entry on each failing
        /// page. On success it detaches before starting tAutoLogin, so a later page load cannot
        /// start that thread a second time.
        /// </summary>
        private void webBrowser_DocumentCompleted_MainPage(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (NavigatedToWebsite())
            {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method.
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_MainPage);
                tAutoLogin.Start(main);
            }
        }

        /// <summary>
        /// Checks the password change page first, then the login result. When neither passes, the
        /// handler stays attached and the next completed document is tried again; LoggedInToWebsite
        /// has already written an error entry by then. Download and remittance modes both go to the
        /// retrieval page; any other mode leaves the browser on the home page with no step handler
        /// attached.
        /// </summary>
        private void webBrowser_DocumentCompleted_LoginPage(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (PasswordChangeRequest())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_LoginPage);
                ChangePassword();
                webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_PasswordChange);
            }
            else if (LoggedInToWebsite())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_LoginPage);

                if (main.CheckIfDoingDownload(main.sTransmitMode))
                {
                    NavigateToDownloadPage();
                    webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_DownloadPage);
                }
                else if (main.CheckIfDoingRemittance(main.sTransmitMode))
                {
                    NavigateToDownloadPage();
                    webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_DownloadPage);
                }
            }
        }

        /// <summary>
        /// Runs after ChangePassword submits. PasswordChanged has already sent the browser toward
        /// the home page by script before this handler navigates to the retrieval page, so two
        /// navigations are issued back to back. The mode branches match those of the login page
        /// handler.
        /// </summary>
        private void webBrowser_DocumentCompleted_PasswordChange(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (PasswordChanged())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_PasswordChange);
                if (main.CheckIfDoingDownload(main.sTransmitMode))
                {
                    NavigateToDownloadPage();
                    webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_DownloadPage);
                }
                else if (main.CheckIfDoingRemittance(main.sTransmitMode))
                {
                    NavigateToDownloadPage();
                    webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_DownloadPage);
                }
            }
        }

        /// <summary>
        /// Detaches, submits every file in the upload folder, then waits on
        /// webBrowser_DocumentCompleted_UploadFile for the upload page to come back.
        /// </summary>
        private void webBrowser_DocumentCompleted_UploadPage(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (NavigatedToUploadPage())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_UploadPage);

                UploadEcsClaimFiles();
                webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_UploadFile);
                
            }
        }

        /// <summary>
        /// When the upload page reloads, UploadedEcsClaimFile checks the result windows. In
        /// download mode the chain continues to the retrieval page; otherwise the session is logged
        /// out right away.
        /// </summary>
        private void webBrowser_DocumentCompleted_UploadFile(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (NavigatedToUploadPage())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_UploadFile);

                UploadedEcsClaimFile();

                if (main.CheckIfDoingDownload(main.sTransmitMode))
                {
                    NavigateToDownloadPage();
                    webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_DownloadPage);
                }
                else
                {
                    LogOutFromWebsite();
                }
            }
        }

        /// <summary>
        /// The steps run in a fixed order. The folder is emptied before any download, and the
        /// listing is expanded by script before names are read from the page. The worker starts
        /// only after alViewerDownloadFileNames has been filled, because it reads that list.
        /// </summary>
        private void webBrowser_DocumentCompleted_DownloadPage(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (NavigatedToDownloadPage())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_DownloadPage);
                EmptyDownloadFolder();
                ExpandAllFileList();
                GenerateDownloadFileList();
                DownloadFiles();
            }
        }

        /// <summary>
        /// Testing mode joins the testing base URL with the login page path; production uses the
        /// production URL alone. The URL is stored in sUrlAccess before navigating so a later
        /// failure check can report it. An exception is logged, not passed on, and the navigation
        /// is not retried.
        /// </summary>
        public void NavigateToWebsite()
        {
            string accessUrl = "";

            try
            {
                if (main.sRunMode.Equals("1"))
                {
                    main.WriteCaptureFile("Running in Testing Mode", WriteCaptureStatus.AppendToWholeFile);
                    accessUrl = main.webScript.sTestingUrl + main.webScript.sTestingLoginPageUrl;
                }
                else
                {
                    main.WriteCaptureFile("Running in Production Mode", WriteCaptureStatus.AppendToWholeFile);
                    accessUrl = main.webScript.sProductionUrl;
                }
                sUrlAccess = accessUrl;

                main.WriteActivityFile("Navigating to URL " + accessUrl);
                main.WriteCaptureFile("Navigating to URL " + accessUrl, WriteCaptureStatus.AppendToWholeFile);

                main.webDriver.NavigateToUrl(accessUrl);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot access '" + accessUrl + "' ", e);
            }
        }

        /// <summary>
        /// Returns false when the page contains the text for a URL that could not be retrieved, and
        /// also when the check itself throws; any other page counts as retrieved.
        /// </summary>
        public bool NavigatedToWebsite()
        {
            try
            {
                string displayFailMessage = "The requested URL could not be retrieved";
                if (main.webDriver.CheckPageForError(displayFailMessage))
                {
                    main.WriteActivityFile("The URL could not be retrieved!");
                    main.WriteCaptureFile("The URL could not be retrieved", WriteCaptureStatus.AppendToWholeFile);
                    main.WriteErrorFile("Cannot access '" + sUrlAccess + "' !", WebEcsBase.URL_NOT_RETRIEVED_ERROR);
                    return false;
                }

                main.WriteActivityFile("The URL was retrieved");
                main.WriteCaptureFile("The URL was retrieved", WriteCaptureStatus.AppendToWholeFile);
                return true;
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot check URL retrieval", e);
                return false;
            }
        }

        /// <summary>
        /// Fills the username and password from main and clicks the button named by
        /// sTestingLoginButton in both run modes. The capture log masks the password, and each log
        /// entry is written before its action, so the last entry names the step that failed.
        /// </summary>
        public void LoginToWebsite()
        {
            try
            {
                main.WriteActivityFile("Logging in to Medicaid PA EBX EDS website");

                main.WriteCaptureFile("Setting username edit box '" + main.webScript.sUsernameEditBox +
                               "' with username '" + main.sUsername + "'", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.SetEditBoxValue(main.webScript.sUsernameEditBox, main.sUsername);

                main.WriteCaptureFile("Setting password edit box '" + main.webScript.sPasswordEditBox +
                               "' with password '********'", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.SetEditBoxValue(main.webScript.sPasswordEditBox, main.sPassword);

                main.WriteCaptureFile("Clicking Button 'button' to validate user and login to website", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.ClickButton(main.webScript.sTestingLoginButton);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot login to website", e);
            }
        }

        /// <summary>
        /// Both known failure messages are looked for before the page title, so a page showing
        /// either one fails even when its title matches. Success needs the location name to equal
        /// the current mode's home page title exactly. Each failure path also writes an error file
        /// entry.
        /// </summary>
        public bool LoggedInToWebsite()
        {
            try
            {
                if (main.webDriver.CheckPageForMessage(main.webScript.sInvalidLoginMessage))
                {
                    main.WriteActivityFile("Login failed, username and/or password is invalid");
                    main.WriteCaptureFile("Cannot login, username and/or password is invalid", WriteCaptureStatus.AppendToWholeFile);
                    main.WriteErrorFile("Login failed, username and/or password is invalid", WebEcsBase.USER_LOGIN_ERROR);
                    return false;
                }
                else if (main.webDriver.CheckPageForMessage(main.webScript.sAccountDisabledMessage))
                {
                    main.WriteActivityFile("Login failed, user account has been disabled");
                    main.WriteCaptureFile("Cannot login, user account has been disabled", WriteCaptureStatus.AppendToWholeFile);
                    main.WriteErrorFile("Login failed, user account has been disabled", WebEcsBase.USER_LOGIN_ERROR);
                    return false;
                }
                else
                {
                    string checkPageTitle = "";
                    string displayPageTitle = main.webDriver.GetLocationName();
                    if (main.sRunMode.Equals("1"))
                    {
                        checkPageTitle = main.webScript.sTestingHomePageTitle;
                    }
                    else
                    {
                        checkPageTitle = main.webScript.sWebBbsHomePageTitle;
                    }

                    if (displayPageTitle.Equals(checkPageTitle))
                    {
                        main.WriteActivityFile("Login was successful, loaded home page " + checkPageTitle);
                        main.WriteCaptureFile("Login was successful, loaded home page " + checkPageTitle, WriteCaptureStatus.AppendToWholeFile);
                        return true;
                    }

                    main.WriteActivityFile("Failed to reach home page " + checkPageTitle);
                    main.WriteCaptureFile("Failed to reach home page " + checkPageTitle, WriteCaptureStatus.AppendToWholeFile);
                    main.WriteErrorFile("Failed to reach home page " + checkPageTitle, main.PAGE_LOAD_ERROR);
                    return false;
                }
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot login to website", e);
                return false;
            }
        }

        /// <summary>
        /// Accepts either the production or the testing change password title, whatever the run
        /// mode. When neither matches it returns false without an error entry; a lookup that throws
        /// is logged and also returns false.
        /// </summary>
        public bool PasswordChangeRequest()
        {
            try
            {
                string displayPageTitle = main.webDriver.GetLocationName();
                if (displayPageTitle.Equals(main.webScript.sChangePasswordTitle) ||
                    displayPageTitle.Equals(main.webScript.sTestingChangePasswordTitle))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot check password change request", e);
                return false;
            }
        }

        /// <summary>
        /// Enters the current password from sPassword, then sNewPassword in both the new and the
        /// confirm boxes, and submits through the button found by its value. Nothing here updates
        /// sPassword; PasswordChanged records the new one in the status file once the site confirms
        /// it.
        /// </summary>
        public void ChangePassword()
        {
            try
            {
                main.WriteActivityFile("Changing password with the Medicaid PA EBX EDS website");

                main.WriteCaptureFile("Setting current password edit box '" + main.webScript.sOldPasswordEditBox +
                               "' with old password '********'", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.SetEditBoxValue(main.webScript.sOldPasswordEditBox, main.sPassword);
                
                main.WriteCaptureFile("Setting new password edit box '" + main.webScript.sNewPasswordEditBox +
                    "' with new password '********'", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.SetEditBoxValue(main.webScript.sNewPasswordEditBox, main.sNewPassword);

                main.WriteCaptureFile("Setting confirm password edit box '" + main.webScript.sPasswordCheckEditBox +
                    "' with new password '********'", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.SetEditBoxValue(main.webScript.sPasswordCheckEditBox, main.sNewPassword);

                main.WriteCaptureFile("Clicking button with value '" + main.webScript.sValidatePswdButton +
                    "' to validate password change", WriteCaptureStatus.AppendToWholeFile);

                main.webDriver.ClickUnknownButtonWithValue(main.webScript.sValidatePswdButton);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot change password for website", e);
            }
        }

        /// <summary>
        /// Success is decided only by the success message on the page. On success the new password
        /// goes to the status file before anything else, then a script sends the browser to the
        /// home page. Without the message an error entry is written and false is returned, which
        /// keeps the password change handler attached.
        /// </summary>
        public bool PasswordChanged()
        {
            try
            {
                if (main.webDriver.CheckPageForMessage(main.webScript.sPswdChangeSuccessMessage))
                {
                    main.WriteStatusFile(main.WEB_ECS_PASSWORD_CHANGE, main.sNewPassword);
                    main.WriteActivityFile("Login was successful, password changed");
                    main.WriteCaptureFile("Login was successful, password changed", WriteCaptureStatus.AppendToWholeFile);

                    main.WriteCaptureFile("Executing javascript '" + main.webScript.sGoNewPagePswdJavaScript + "' to go to home page", WriteCaptureStatus.AppendToWholeFile);
                    main.webDriver.ExecuteJavaScript(main.webScript.sGoNewPagePswdJavaScript);

                    return true;
                }

                main.WriteActivityFile("Failed to change password");
                main.WriteCaptureFile("Failed to change password", WriteCaptureStatus.AppendToWholeFile);
                main.WriteErrorFile("Failed to change password", main.PAGE_LOAD_ERROR);

                return false;
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot change password for website", e);
                return false;
            }
        }

        /// <summary>
        /// Joins the current mode's base URL with sTestingFileSubmissionJsp in both modes; an
        /// exception is logged rather than passed on.
        /// </summary>
        public void NavigateToUploadPage()
        {
            string accessUrl = "";

            try
            {
                if (main.sRunMode.Equals("1"))
                {
                    accessUrl = main.webScript.sTestingUrl + main.webScript.sTestingFileSubmissionJsp;
                }
                else
                {
                    accessUrl = main.webScript.sProductionUrl + main.webScript.sTestingFileSubmissionJsp;
                }

                main.WriteActivityFile("Navigating to JSP URL " + accessUrl + " for file submission");
                main.WriteCaptureFile("Navigating to JSP URL " + accessUrl + " for file submission", WriteCaptureStatus.AppendToWholeFile);

                main.webDriver.NavigateToUrl(accessUrl);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not navigate to JSP URL " + accessUrl + " for file submission", e);
            }
        }

        /// <summary>
        /// Production compares against sFileSubmissionJsp and sFileSubmissionTitle, testing against
        /// the testing pair. The check passes when the location name equals either the expected
        /// title or the full URL; otherwise it writes an error entry and returns false.
        /// </summary>
        public bool NavigatedToUploadPage()
        {
            string accessUrl = "";
            string checkPageTitle = "";

            try
            {
                if (main.sRunMode.Equals("1"))
                {
                    accessUrl = main.webScript.sTestingUrl + main.webScript.sTestingFileSubmissionJsp;
                    checkPageTitle = main.webScript.sTestingFileSubmissionTitle;
                }
                else
                {
                    accessUrl = main.webScript.sProductionUrl + main.webScript.sFileSubmissionJsp;
                    checkPageTitle = main.webScript.sFileSubmissionTitle;
                }

                string currentPageTitle = main.webDriver.GetLocationName();
                if (currentPageTitle.Equals(checkPageTitle) ||
                    currentPageTitle.Equals(accessUrl))
                {
                    main.WriteActivityFile("Successfully loaded file submission page " + accessUrl);
                    main.WriteCaptureFile("Successfully reached file submission page " + accessUrl, WriteCaptureStatus.AppendToWholeFile);
                    
                    return true;
                }

                main.WriteActivityFile("Failed to reach file submission page " + accessUrl);
                main.WriteCaptureFile("Failed to reach file submission page " + accessUrl, WriteCaptureStatus.AppendToWholeFile);
                main.WriteErrorFile("Failed to reach file submission page " + accessUrl, main.PAGE_LOAD_ERROR);
                return false;
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not navigate to JSP URL " + accessUrl + " for file submission", e);
                return false;
            }
        }

        /// <summary>
        /// Joins the current mode's base URL with sTestingFileRetrievalJsp in both modes; an
        /// exception is logged rather than passed on.
        /// </summary>
        public void NavigateToDownloadPage()
        {
            string accessUrl = "";

            try
            {
                if (main.sRunMode.Equals("1"))
                {
                    accessUrl = main.webScript.sTestingUrl + main.webScript.sTestingFileRetrievalJsp;
                }
                else
                {
                    accessUrl = main.webScript.sProductionUrl + main.webScript.sTestingFileRetrievalJsp;
                }

                main.WriteActivityFile("Navigating to JSP URL " + accessUrl + " for file retrieval");
                main.WriteCaptureFile("Navigating to JSP URL " + accessUrl + " for file retrieval", WriteCaptureStatus.AppendToWholeFile);

                main.webDriver.NavigateToUrl(accessUrl);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not navigate to JSP URL " + accessUrl + " for file retrieval", e);
            }
        }

        /// <summary>
        /// Production compares against sFileRetrievalJsp and sFileRetrievalTitle, testing against
        /// the testing pair. The check passes on a match with either the title or the full URL; a
        /// failure writes an error entry and keeps the retrieval handler attached.
        /// </summary>
        public bool NavigatedToDownloadPage()
        {
            string accessUrl = "";
            string checkPageTitle = "";

            try
            {
                if (main.sRunMode.Equals("1"))
                {
                    accessUrl = main.webScript.sTestingUrl + main.webScript.sTestingFileRetrievalJsp;
                    checkPageTitle = main.webScript.sTestingFileRetrievalTitle;
                }
                else
                {
                    accessUrl = main.webScript.sProductionUrl + main.webScript.sFileRetrievalJsp;
                    checkPageTitle = main.webScript.sFileRetrievalTitle;
                }

                string currentPageTitle = main.webDriver.GetLocationName();
                if (currentPageTitle.Equals(checkPageTitle) ||
                    currentPageTitle.Equals(accessUrl))
                {
                    main.WriteActivityFile("Successfully loaded file retrieval page " + accessUrl);
                    main.WriteCaptureFile("Successfully reached file retrieval page " + accessUrl, WriteCaptureStatus.AppendToWholeFile);

                    return true;
                }

                main.WriteActivityFile("Failed to reach file retrieval page " + accessUrl);
                main.WriteCaptureFile("Failed to reach file retrieval page " + accessUrl, WriteCaptureStatus.AppendToWholeFile);
                main.WriteErrorFile("Failed to reach file retrieval page " + accessUrl, main.PAGE_LOAD_ERROR);
                return false;
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not navigate to JSP URL " + accessUrl + " for file retrieval", e);
                return false;
            }
        }


        /// <summary>
        /// For each file in the upload folder, sets sViewerUploadFileName, builds an AutoFileUpload
        /// for it, puts the path into the upload edit box, waits with the limit 30 and runs the
        /// upload script. Returns true on every path, even after a logged exception; an empty
        /// folder only logs completion.
        /// </summary>
        public bool UploadEcsClaimFiles()
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(main.webScript.sUploadDirectory);
                FileInfo[] Files;
                Files = dInfo.GetFiles("*.*");
                AutoFileUpload oAutoFileUpload;

                foreach (FileInfo file in Files)
                {
                    main.sViewerUploadFileName = file.FullName;
                    main.WriteActivityFile("Attempting to upload ECS claims file '" + main.sViewerUploadFileName + "'");
                    main.WriteCaptureFile("Attempting to upload ECS claims file '" + main.sViewerUploadFileName + "'", WriteCaptureStatus.AppendToWholeFile);

                    oAutoFileUpload = new AutoFileUpload(main, main.ieDriver, main.sViewerUploadFileName);
                    main.WriteCaptureFile("Setting edit box '" + main.webScript.sUploadFileEditBox +
                        "' to set upload file name '" + main.sViewerUploadFileName + "'", WriteCaptureStatus.AppendToWholeFile);
                    main.webDriver.ClickAndSetEditBox(main.webScript.sUploadFileEditBox, main.sViewerUploadFileName);

                    oAutoFileUpload.WaitForFileUpload(30);
                    main.webDriver.ExecuteJavaScript(main.webScript.sUploadFileJavaScript);
                    // One copy of the handler is attached per file, so three files attach three
                    // copies.
                    webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_UploadedFile);
                }

                main.WriteActivityFile("File upload process complete");
                main.WriteCaptureFile("File upload process completed, " + main.iViewerFilesUploaded + " files have been uploaded", WriteCaptureStatus.AppendToWholeFile);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not complete file upload process", e);
            }

            return true;
        }

        /// <summary>
        /// UploadedEcsClaimFile returns true on every path, so each completed document removes one
        /// attached copy of this handler, whether or not the upload was confirmed.
        /// </summary>
        private void webBrowser_DocumentCompleted_UploadedFile(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (UploadedEcsClaimFile())
            {
                webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_UploadedFile);
            }
        }

        /// <summary>
        /// The upload counts as done when any of three window checks succeeds. On success the
        /// upload counter rises by one and every file in the upload folder is deleted, not only
        /// sViewerUploadFileName. Returns true whether or not anything was confirmed, and also
        /// after a logged exception.
        /// </summary>
        public bool UploadedEcsClaimFile()
        {
            try
            {
                bool bUploadedFile = false;
                string windowTitle = "";
                // Testing and production each have their own fixed window title here; these
                // strings do not come from webScript.
                if (main.sRunMode.Equals("1"))
                {
                    windowTitle = "https://b2b-mo.svcs.hp.com/WbbsUploadServlet"; 
                }
                else
                {
                    windowTitle = "https://www.prod.ebx-eds.com/WbbsUploadServlet"; 
                }

                // All three checks run even after an earlier one has succeeded, so each one still
                // gets the chance to close its window.
                if (main.webDriver.CheckForAndCloseNewIeWindow(main.webScript.sSubmissionStatusTitle))
                {
                    bUploadedFile = true;
                }

                if (main.webDriver.CheckForAndCloseNewIeWindowByTitleAndMessage(windowTitle, main.webScript.sSubmissionSuccessMessage))
                {
                    bUploadedFile = true;
                }

                if (main.webDriver.LookForIeWindowByTitle(main.webScript.sSubmissionStatusTitle))
                {
                    bUploadedFile = true;
                }

                if (bUploadedFile)
                {
                        main.WriteActivityFile("File " + main.sViewerUploadFileName + " uploaded successfully");
                        main.WriteCaptureFile("File " + main.sViewerUploadFileName + " uploaded successfully", WriteCaptureStatus.AppendToWholeFile);
                        main.iFilesUploaded++;

                        DirectoryInfo dInfo = new DirectoryInfo(main.webScript.sUploadDirectory);
                        FileInfo[] Files;
                        Files = dInfo.GetFiles("*.*");
                        foreach (FileInfo file in Files)
                        {
                            main.WriteActivityFile("Deleting '" + file.FullName + "' from Norrimex upload folder");
                            main.WriteCaptureFile("Deleting '" + file.FullName + "' from Norrimex upload folder", WriteCaptureStatus.AppendToWholeFile);
                            file.Delete();
                        }
                }
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not complete file upload process", e);
            }

            return true;
        }

        /// <summary>
        /// The folder is listed before the try, so an error while reading it reaches the caller
        /// unlogged. Inside the try, a failed delete is logged and ends the loop, leaving the
        /// remaining files in place.
        /// </summary>
        public void EmptyDownloadFolder()
        {
            DirectoryInfo dInfo = new DirectoryInfo(main.webScript.sDownloadDirectory);
            FileInfo[] Files;
            Files = dInfo.GetFiles("*.*");

            try
            {
                main.WriteCaptureFile("Emptying download directory of previously downloaded files", WriteCaptureStatus.AppendToWholeFile);
                foreach (FileInfo file in Files)
                {
                    file.Delete();
                }
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Could not empty download folder", e);
            }

        }

        /// <summary>
        /// Runs the sExpandAllJavaScript script so the full listing is on the page before
        /// GenerateDownloadFileList reads names from it.
        /// </summary>
        public void ExpandAllFileList()
        {
            try
            {
                main.WriteCaptureFile("Executing javascript '" + main.webScript.sExpandAllJavaScript + "' to list all files available for download", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.ExecuteJavaScript(main.webScript.sExpandAllJavaScript);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot obtain file download list", e);
            }
        }

        /// <summary>
        /// Builds the date list from sDownloadFrom to sDownloadThru through
        /// main.GenerateDownloadDateRange, passing 1 as the last argument. The driver then fills
        /// alViewerDownloadFileNames from the page table using alDownloadTypeList and those dates.
        /// That list is not cleared here, so it keeps whatever it already held.
        /// </summary>
        public void GenerateDownloadFileList()
        {
            ArrayList DownloadDateRange = new ArrayList();

            try
            {
                main.GenerateDownloadDateRange(main.sDownloadFrom, main.sDownloadThru, DownloadDateRange, 1);

                main.WriteActivityFile("Searching for files available for downloading");
                main.WriteCaptureFile("Searching for files available for downloading", WriteCaptureStatus.AppendToWholeFile);

                main.webDriver.GetFileNamesByTableAndRange(main.alViewerDownloadFileNames, main.alDownloadTypeList, DownloadDateRange);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Cannot obtain file download list", e);
            }

        }

        /// <summary>
        /// Resets the download count to 0 and starts tAutoDownload, which does the rest; the method
        /// returns at once without waiting for any download.
        /// </summary>
        public void DownloadFiles()
        {
            main.iViewerFilesDownloaded = 0;

            main.WriteCaptureFile("Begin looping through report file name links for downloading", WriteCaptureStatus.AppendToWholeFile);

            tAutoDownload.Start(main);
        }

        /// <summary>
        /// Runs from downloadButton_Click on the form's thread. It clicks the link named by
        /// sViewerDownloadFileName, which AutoDownload sets just before pressing the button.
        /// </summary>
        public void DownloadNextFile()
        {
            main.WriteCaptureFile("Clicking link to download file '" + main.sViewerDownloadFileName + "'", WriteCaptureStatus.AppendToWholeFile);
            main.webDriver.ClickLink(main.sViewerDownloadFileName);
        }

        /// <summary>
        /// Runs on tAutoDownload and skips null and empty names. For each other name it stores the
        /// name in sViewerDownloadFileName, presses Download so the form clicks that link, and
        /// waits 2000 ms. It then builds an AutoFileDownload for the download folder and that name,
        /// and counts the file when FileDownloaded is true. After the loop it presses Exit, which
        /// leads to logout and disposal; with an empty list that happens at once.
        /// </summary>
        public static void AutoDownload(Object oObject)
        {
            MedicaidPaMain main = (MedicaidPaMain)oObject;
            AutoDialog.AutoDialog autoIe = new AutoDialog.AutoDialog(main, null);


            foreach (string sServiceReportFileName in main.alViewerDownloadFileNames)
            {
                if (sServiceReportFileName != null &&
                    sServiceReportFileName.Length > 0)
                {
                    main.WriteActivityFile("Attempting to download file '" + sServiceReportFileName + "'");
                    main.WriteCaptureFile("Attempting to download file '" + sServiceReportFileName + "'", WriteCaptureStatus.AppendToWholeFile);

                    // Must be set before the Download press, because DownloadNextFile reads it on
                    // the form's thread to choose the link.
                    main.sViewerDownloadFileName = sServiceReportFileName;
                    autoIe.AutomateDialogButtonEx("WebViewer", "Download");
                    Thread.Sleep(2000);

                    // For a name of 21 characters or more, this keeps characters 0 to 7, adds "-",
                    // then keeps characters 9 to 20; a shorter name is kept whole. The result is
                    // used only in the log line.
                    string sDownloadedFileName = sServiceReportFileName.Length >= 21 ? sServiceReportFileName.Substring(0, 8) + "-" + sServiceReportFileName.Substring(9, 12) : sServiceReportFileName;

                    // The file name is passed twice, along with the value 60 and the running
                    // count. The count passed is the value before this file is added.
                    AutoFileDownload oFileDL = new AutoFileDownload(main,
                                                                     main.autoIePopUp,
                                                                     main.webScript.sDownloadDirectory,
                                                                     main.sViewerDownloadFileName,
                                                                     main.sViewerDownloadFileName,
                                                                     60,
                                                                     main.iViewerFilesDownloaded);
                    // Only a confirmed download raises the count. The capture line below is
                    // written either way, so two failures in a row log the same total twice.
                    if (oFileDL.FileDownloaded)
                    {
                        main.WriteActivityFile("ECS report file '" + sDownloadedFileName + "' downloaded");
                        Thread.Sleep(1000);
                        main.iViewerFilesDownloaded++;
                    }
                    main.WriteCaptureFile(main.iViewerFilesDownloaded + " Files have now been downloaded", WriteCaptureStatus.AppendToWholeFile);
                    Thread.Sleep(1000);
                }
            }

            // Reached once every name has been tried, whether or not any download succeeded.
            autoIe.AutomateDialogButtonEx("WebViewer", "Exit");
        }

        /// <summary>
        /// Joins the current mode's base URL with sLogoutJsp, navigates there and only then
        /// attaches the logout handler. If building the URL or navigating throws, the exception is
        /// logged and no handler is attached, so this path does not dispose the form.
        /// </summary>
        public void LogOutFromWebsite()
        {
            string accessUrl = "";

            try
            {
                if (main.sRunMode.Equals("1"))
                {
                    accessUrl = main.webScript.sTestingUrl + main.webScript.sLogoutJsp;
                }
                else
                {
                    accessUrl = main.webScript.sProductionUrl + main.webScript.sLogoutJsp;
                }
                main.WriteActivityFile("Logging out from website");
                main.WriteCaptureFile("Accessing JSP URL " + accessUrl + " to logout from website", WriteCaptureStatus.AppendToWholeFile);
                main.webDriver.NavigateToUrl(accessUrl);
                webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_LogOut);
            }
            catch (Exception e)
            {
                main.WriteExceptionError("Accessing " + accessUrl + " to log out from website", e);
            }
        }

        /// <summary>
        /// Detaches itself and disposes the form on the first completed document after the logout
        /// navigation, without checking which page loaded.
        /// </summary>
        private void webBrowser_DocumentCompleted_LogOut(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted_LogOut);
            this.Dispose();
        }

		/// <summary>
		/// components is released only when disposing is true and it is not null; the base Form
		/// then disposes the window and its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates only the three buttons, because webBrowser already exists when this runs. The
		/// browser fills the 823 by 602 client area, and the buttons are 5 by 5 pixels at small
		/// offsets; the worker threads press them by their text through the AutoDialog helper.
		/// </summary>
		private void InitializeComponent()
		{
            this.downloadButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.loginButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
			// 
			// webBrowser
			// 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(823, 602);
            this.webBrowser.TabIndex = 0;
            // 
            // downloadButton
            // 
            this.downloadButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.downloadButton.Location = new System.Drawing.Point(1, 1);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(5, 5);
            this.downloadButton.TabIndex = 2;
            this.downloadButton.Text = "Download";
            this.downloadButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.downloadButton.UseVisualStyleBackColor = true;
            // 
            // exitButton
            // 
            this.exitButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.exitButton.Location = new System.Drawing.Point(10, 10);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(5, 5);
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "Exit";
            this.exitButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.exitButton.UseVisualStyleBackColor = true;
            // 
            // loginButton
            // 
            this.loginButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.loginButton.Location = new System.Drawing.Point(20, 20);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new System.Drawing.Size(5, 5);
            this.loginButton.TabIndex = 2;
            this.loginButton.Text = "Login";
            this.loginButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.loginButton.UseVisualStyleBackColor = true;
            // 
            // WebViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(823, 602);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.loginButton);
            this.Name = "WebViewer";
            this.Text = "WebViewer";
            this.ResumeLayout(false);

        }
	}
}
