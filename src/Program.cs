using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using WebEcs;
using IeDriverNs;
using WebDriverNs;

namespace WebEcs
{
    /// <summary>
    /// Drives the whole agent from its constructor: read the startup file, prepare directories and
    /// registry, then either run the viewer alone or log in through IE, upload, show the viewer and
    /// log out.
    /// </summary>
    public class MedicaidPaMain : WebEcsBase
    {
        public System.Collections.ArrayList alDownloadTypeList = new System.Collections.ArrayList();

        public bool bWaitForPage = true;

        public IeDriver ieDriver;
        public WebDriver webDriver;
        public WebViewer webViewer;
        public WebScript webScript;

        public AutoDialog.AutoIePopUp autoIePopUp;
        public WebEcsBase.CheckForUserAbort checkUserAbort;

        public int iFilesUploaded = 0;
        public int iFilesDownloaded = 0;

        public int iViewerFilesUploaded = 0;

        public int iViewerFilesDownloaded = 0;

        public string sViewerUploadFileName = "";
        public System.Collections.ArrayList alViewerDownloadFileNames = new System.Collections.ArrayList();
        public string sViewerDownloadFileName = "";


        [STAThread]
        static void Main(string[] args)
        {
            // Visual styles must be enabled before any form is created, and the viewer form is
            // created later in the constructor.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // All work happens inside the constructor, so Main returns only after the agent has
            // finished or bailed out.
            new MedicaidPaMain();
        }


        public MedicaidPaMain()
        {
            // Check optional parameters on agent startup command
            bWaitForPage = !CheckIfDoNotWaitForPage();

            // Write to an activity file what is happening
            WriteActivityFile("Medicaid PA Web ECS Started");

            // Send to the capture window what is happening
            WriteCaptureFile("Medicaid PA Web ECS Started", WriteCaptureStatus.WriteToNorrimexLog);

            /// GET AGENT STARTUP INFORMATION
            ///

            WriteCaptureFile("Getting agent startup information from Norrimex", WriteCaptureStatus.AppendToWholeFile);

            if (File.Exists("c:\\norrimex\\ecs\\EcsInfo.ccs"))
            {
                GetStartupInformation();
                // The startup file is consumed, so a second run without a new file stops at the
                // else branch below.
                File.Delete("c:\\norrimex\\ecs\\EcsInfo.ccs");          // delete file after contents have been accessed
            }
            else
            {
                WriteCaptureFile("Agent startup script not found", WriteCaptureStatus.AppendToWholeFile);
                // Returning here skips QuitMedicaidPaWebAgent, so no final status or done file is
                // written when the startup script is missing.
                return;
            }


            // Set the download list if not specified by Norrimex startup command
            if (alDownloadTypeList.Count == 0)
            {
                // 835
                if (this.sTransmitMode.Equals("4"))
                {
                    alDownloadTypeList.Add(".835");
                }
                // the rest 
                else
                {
                    alDownloadTypeList.Add(".ZZZ");
                    alDownloadTypeList.Add(".TXN");
                    alDownloadTypeList.Add(".997");
                    alDownloadTypeList.Add(".999");
                }
            }

            /// Initialize site specifics into WebScript class
            ///

            WriteCaptureFile("Initializing Web Script", WriteCaptureStatus.AppendToWholeFile);

            // WebScript must exist before the directory checks and registry settings, because they
            // read its paths and hosts.
            webScript = new WebScript();
            webScript.InitializeWebScript();

            // Check that upload and download directories exist, create them if they don't
            if (!System.IO.Directory.Exists(webScript.sUploadDirectory))
            {
                System.IO.Directory.CreateDirectory(webScript.sUploadDirectory);
            }

            if (!System.IO.Directory.Exists(webScript.sDownloadDirectory))
            {
                System.IO.Directory.CreateDirectory(webScript.sDownloadDirectory);
            }

            /// Initialize OS specifics into WebEcsBase 
            ///

            // Initialize OS registry and local ip information for operating system being used
            InitializeOsSpecifics();

            // Set the local download directory registry key for file submission pages
            SetDownloadDirectoryInRegistry(webScript.sDownloadDirectory);

            // Set the web site as a trusted site registry key to automatically download attachment files
            SetWebsiteAsTrustedSiteInRegistry(webScript.sTestingHost, webScript.sTestingDomain);
            // Both testing and production hosts are trusted whatever the run mode, so switching
            // modes needs no registry change.
            SetWebsiteAsTrustedSiteInRegistry(webScript.sProductionHost, webScript.sProductionDomain);

            // Disable the IE pop-up blocker prior to navigating to any site
            DisableIePopupBlocker();


            /// Start the AutoIePopUp thread
            ///

            autoIePopUp = new AutoDialog.AutoIePopUp(this, null, "MedicaidPa.exe", "MedicaidPa.vshost.exe");

            /// Start the UserAbort thread
            ///

            new CheckForUserAbort(this, null);

            // Start the appropriate IE driver based on the transmit mode
            if (((CheckIfDoingDownload(this.sTransmitMode)) || (CheckIfDoingRemittance(this.sTransmitMode))) &&
                (!CheckIfDoingUpload(this.sTransmitMode)))
            {
                // Start webViewer if only Download or Remittance portion specified
                /// Create the web driver to contain WebEcs viewer
                /// 
                WriteCaptureFile("Initializing Web Driver", WriteCaptureStatus.AppendToWholeFile);
                this.webDriver = new WebDriver();
                // Send information to the capture window
                webDriver.InitializeCaptureLog(XmlCaptureWriter);
                /// Instantiate out seperate WebViewer form
                ///
                WriteCaptureFile("Initializing Dialog Controller", WriteCaptureStatus.AppendToWholeFile);

                // Send what is happening to the viewer form window
                webViewer = new WebViewer(this);
                // Application.Run blocks until the viewer form closes; only then does the final
                // status get written.
                Application.Run(webViewer);
            }
            // Start WebIE in every other case
            else
            {
                /// Create ActiveX control and show WebIE client window
                ///
                WriteCaptureFile("Initializing IE driver", WriteCaptureStatus.AppendToWholeFile);
                ieDriver = new IeDriver();
                ieDriver.InitializeCaptureLog(XmlCaptureWriter);
                ieDriver.MakeVisible(CheckIfUsingViewMode());

                // Runs synchronously; QuitMedicaidPaWebAgent below is reached only after
                // navigation, upload, viewer and logout have all returned.
                AutomateWebsite();
            }


            // Write the final status and finish the agent
            this.QuitMedicaidPaWebAgent();
        }


        public void AutomateWebsite()
        {
            if (NavigateToWebsite())
            {
                if (LoginToWebsite())
                {
                    // Modes "0" and "1" upload; modes "0", "2" and "4" open the viewer below. Any
                    // other mode still logs in and out but does neither.
                    if ((this.sTransmitMode.Equals("0")) || (this.sTransmitMode.Equals("1")))
                    {
                        if (NavigateToFileSubmissionPage())
                        {
                            // Upload runs only when the submission page is confirmed; a failure
                            // there still lets the viewer and logout run.
                            UploadEcsClaimsFiles();
                        }
                    }

                    if ((this.sTransmitMode.Equals("0")) || (this.sTransmitMode.Equals("2")) || (this.sTransmitMode.Equals("4")))
                    {
                        /// Create the web driver to contain WebEcs viewer
                        /// 
                        WriteCaptureFile("Initializing Web Driver", WriteCaptureStatus.AppendToWholeFile);
                        this.webDriver = new WebDriver();
                        // Send information to the capture window
                        webDriver.InitializeCaptureLog(XmlCaptureWriter);
                        /// Instantiate out seperate WebViewer form
                        ///
                        WriteCaptureFile("Initializing Dialog Controller", WriteCaptureStatus.AppendToWholeFile);

                        // Send what is happening to the viewer form window
                        webViewer = new WebViewer(this);
                        // Blocks until the viewer is closed, so logout happens only after all
                        // downloads are done.
                        Application.Run(webViewer);
                    }

                    // Logout is reached only after a successful login, whatever happened during
                    // upload or viewing.
                    LogoutFromWebsite();
                }
            }
        }

        public bool NavigateToWebsite()
        {
            string sLoadUrl = "";

            try
            {
                // Determine if logging into testing or production web site URL
                if (this.sRunMode.Equals("1"))
                {
                    WriteCaptureFile("Running in Testing Mode", WriteCaptureStatus.AppendToWholeFile);
                    // Testing mode appends the login page path to the base URL; production
                    // navigates to the base URL as is.
                    sLoadUrl = webScript.sTestingUrl + webScript.sTestingLoginPageUrl;
                }
                else
                {
                    WriteCaptureFile("Running in Production Mode", WriteCaptureStatus.AppendToWholeFile);
                    sLoadUrl = webScript.sProductionUrl;
                }

                // Log activity to the activity log
                WriteActivityFile("Navigating to URL " + sLoadUrl);
                WriteCaptureFile("Navigating to URL " + sLoadUrl, WriteCaptureStatus.AppendToWholeFile);

                // Navigate to the web site URL, optionally waiting for page to fully load
                ieDriver.NavigateToUrl(sLoadUrl, bWaitForPage);
                // Fixed pauses give the page time to settle; without waiting for the full load the
                // pause grows from one to three seconds.
                Thread.Sleep(1000);

                // If not waiting for page to fully load, sleep a little longer for page load
                if (!this.bWaitForPage)
                {
                    Thread.Sleep(2000);
                }

                // Check to see if an HTTPS site untrusted certificate warning occured and handle
                CheckForIe7SecurityCertificateError(ieDriver);

                // Check whether the URL could not be retrieved
                if (CheckForUrlNotRetrievedError(ieDriver, sLoadUrl))
                {
                    // Returning false stops AutomateWebsite before any login attempt.
                    return false;
                }

                Thread.Sleep(1000);

                return true;
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Cannot access '" + sLoadUrl + "' ", e);
                return false;
            }
        }

        public bool LoginToWebsite()
        {
            try
            {
                // Get location name from toolbar and verify
                string sLocation = ieDriver.GetLocationName();
                // A session that is already on a home page skips entering credentials and reports
                // success.
                if ((sLocation.Equals(webScript.sWebBbsHomePageTitle)) ||
                    (sLocation.Equals(webScript.sTestingHomePageTitle)))
                {
                    WriteActivityFile("Already logged on to Medicaid PA EBX EDS website");
                    WriteCaptureFile("Already logged on to Medicaid PA EBX EDS website", WriteCaptureStatus.AppendToWholeFile);
                    return true;
                }


                WriteActivityFile("Logging in to Medicaid PA EBX EDS website");

                // Set user name
                WriteCaptureFile("Setting username edit box '" + webScript.sUsernameEditBox + "' with username '" + sUsername + "'", WriteCaptureStatus.AppendToWholeFile);
                ieDriver.SetEditBoxValue(webScript.sUsernameEditBox, sUsername);

                // Set password
                WriteCaptureFile("Setting password edit box '" + webScript.sPasswordEditBox + "'", WriteCaptureStatus.AppendToWholeFile);
                ieDriver.SetEditBoxValue(webScript.sPasswordEditBox, sPassword);


                // Click the Login button
                WriteCaptureFile("Clicking Button 'button' to validate user and login to website", WriteCaptureStatus.AppendToWholeFile);
                // The same login button name is used for testing and production.
                ieDriver.ClickButton(webScript.sTestingLoginButton, true);
                Thread.Sleep(2000);

                // If not waiting for page to fully load, sleep a little longer for page load
                if (!this.bWaitForPage)
                {
                    Thread.Sleep(2000);
                }

                // Check if need to change password
                sLocation = ieDriver.GetLocationName();
                // The password is changed only when the portal lands on a change-password page.
                // The result of ChangePassword is not checked here; the message checks and home
                // page check below decide success.
                if ((sLocation.Equals(webScript.sChangePasswordTitle)) ||
                    (sLocation.Equals(webScript.sTestingChangePasswordTitle)))
                {
                    ChangePassword();
                }


                // Check for login failure
                if (ieDriver.CheckPageForMessage(webScript.sInvalidLoginMessage))
                {
                    WriteActivityFile("Login failed, username and/or password is invalid");
                    WriteCaptureFile("Cannot login, username and/or password is invalid", WriteCaptureStatus.AppendToWholeFile);
                    WriteErrorFile("Login failed, username and/or password is invalid", USER_LOGIN_ERROR);

                    return false;
                }

                // Check for account disabled
                if (ieDriver.CheckPageForMessage(webScript.sAccountDisabledMessage))
                {
                    WriteActivityFile("Login failed, user account has been disabled");
                    WriteCaptureFile("Cannot login, user account has been disabled", WriteCaptureStatus.AppendToWholeFile);
                    WriteErrorFile("Login failed, user account has been disabled", USER_LOGIN_ERROR);

                    return false;
                }

                // Verify login was successful and on the home page
                string sHomePage = "";
                string sActivePage = ieDriver.GetLocationName();

                // Determine if logging into testing or production web site URL
                if (this.sRunMode.Equals("1"))
                {
                    sHomePage = webScript.sTestingHomePageTitle;
                }
                else
                {
                    sHomePage = webScript.sWebBbsHomePageTitle;
                }


                if (sActivePage.Equals(sHomePage))
                {
                    WriteActivityFile("Login was successful, loaded home page " + sHomePage);
                    WriteCaptureFile("Login was successful, loaded home page " + sHomePage, WriteCaptureStatus.AppendToWholeFile);
                    return true;
                }
                else
                {
                    WriteActivityFile("Failed to reach home page " + sHomePage);
                    WriteCaptureFile("Failed to reach home page " + sHomePage, WriteCaptureStatus.AppendToWholeFile);
                    WriteErrorFile("Failed to reach home page " + sHomePage, PAGE_LOAD_ERROR);

                    return false;
                }
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Cannot login to website", e);
                return false;
            }
        }

        public bool ChangePassword()
        {
            try
            {
                WriteActivityFile("Changing password with the Medicaid PA EBX EDS website");

                // Set current password
                WriteCaptureFile("Setting current password edit box '" + webScript.sOldPasswordEditBox + "'", WriteCaptureStatus.AppendToWholeFile);
                // The old password field is filled from the current session password, which must
                // still be the one just used to log in.
                ieDriver.SetEditBoxValue(webScript.sOldPasswordEditBox, sPassword);

                // Set new password, and confirm new password
                WriteCaptureFile("Setting new password edit box '" + webScript.sNewPasswordEditBox + "'", WriteCaptureStatus.AppendToWholeFile);
                ieDriver.SetEditBoxValue(webScript.sNewPasswordEditBox, sNewPassword);
                WriteCaptureFile("Setting confirm password edit box '" + webScript.sPasswordCheckEditBox + "'", WriteCaptureStatus.AppendToWholeFile);
                ieDriver.SetEditBoxValue(webScript.sPasswordCheckEditBox, sNewPassword);

                // Click the change password button
                WriteCaptureFile("Clicking button with value '" + webScript.sValidatePswdButton + "' to validate password change", WriteCaptureStatus.AppendToWholeFile);
                ieDriver.ClickUnknownButtonWithValue(webScript.sValidatePswdButton, true);
                Thread.Sleep(2000);

                // If not waiting for page to fully load, sleep a little longer for page load
                if (!this.bWaitForPage)
                {
                    Thread.Sleep(2000);
                }


                // Check for password changed success message
                if (ieDriver.CheckPageForMessage(webScript.sPswdChangeSuccessMessage))
                {
                    // Update web site password, update status file and session password variable
                    WriteStatusFile(WEB_ECS_PASSWORD_CHANGE, sNewPassword);
                    // The session password is replaced only after the portal confirms the change,
                    // so a later re-login uses the new password; the status file carries it back
                    // to the practice software.
                    sPassword = sNewPassword;
                    WriteCaptureFile("Password has been updated", WriteCaptureStatus.AppendToWholeFile);

                    WriteActivityFile("Login was successful, password changed");
                    WriteCaptureFile("Login was successful, password changed", WriteCaptureStatus.AppendToWholeFile);

                    // Execute the Web Interactive System javascript function to return to home page
                    WriteCaptureFile("Executing javascript '" + webScript.sGoNewPagePswdJavaScript + "' to go to home page", WriteCaptureStatus.AppendToWholeFile);
                    // This script returns from the change-password confirmation to the home page,
                    // which the home page check in LoginToWebsite then expects.
                    ieDriver.ExecuteJavaScript(webScript.sGoNewPagePswdJavaScript, bWaitForPage);
                    Thread.Sleep(2000);

                    // If not waiting for page to fully load, sleep a little longer for page load
                    if (!this.bWaitForPage)
                    {
                        Thread.Sleep(2000);
                    }

                    return true;
                }
                else
                {
                    WriteActivityFile("Failed to change password");
                    WriteCaptureFile("Failed to change password", WriteCaptureStatus.AppendToWholeFile);
                    WriteErrorFile("Failed to change password", PAGE_LOAD_ERROR);

                    return false;
                }
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Cannot change password for website", e);
                return false;
            }
        }

        public bool ReloginToWebsite()
        {
            // Relogin to website if returned to the login page
            try
            {
                string sLocation = ieDriver.GetLocationName();
                // Re-login happens only when the browser is back on the login page; on any other
                // page this returns true without doing anything.
                if (sLocation.Equals(webScript.sWebBbsLoginPageTitle))
                {
                    WriteActivityFile("Request to re-login to Medicaid PA EBX EDS website");
                    WriteCaptureFile("Request to re-login to Medicaid PA EBX EDS website", WriteCaptureStatus.AppendToWholeFile);

                    // Set user name
                    WriteCaptureFile("Setting username edit box '" + webScript.sUsernameEditBox + "' with username '" + sUsername + "'", WriteCaptureStatus.AppendToWholeFile);
                    ieDriver.SetEditBoxValue(webScript.sUsernameEditBox, sUsername);

                    // Set password
                    WriteCaptureFile("Setting password edit box '" + webScript.sPasswordEditBox + "'", WriteCaptureStatus.AppendToWholeFile);
                    ieDriver.SetEditBoxValue(webScript.sPasswordEditBox, sPassword);


                    // Execute the Web Interactive System javascript function to validate the login
                    WriteCaptureFile("Executing javascript '" + webScript.sValidateUserJavaScript + "' to validate user and login to website", WriteCaptureStatus.AppendToWholeFile);
                    // Login here is submitted by script rather than by clicking the login button
                    // as LoginToWebsite does.
                    ieDriver.ExecuteJavaScript(webScript.sValidateUserJavaScript, bWaitForPage);
                    Thread.Sleep(2000);

                    // If not waiting for page to fully load, sleep a little longer for page load
                    if (!this.bWaitForPage)
                    {
                        Thread.Sleep(2000);
                    }


                    // Check for account disabled
                    if (ieDriver.CheckPageForMessage(webScript.sAccountDisabledMessage))
                    {
                        WriteActivityFile("Login failed, user account has been disabled");
                        WriteCaptureFile("Cannot login, user account has been disabled", WriteCaptureStatus.AppendToWholeFile);
                      WriteErrorFile("Login failed, user account has been disabled", USER_LOGIN_ERROR);

                        return false;
                    }

                }

                return true;
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Cannot re-login to website", e);
                return false;
            }
        }


        public bool NavigateToFileSubmissionPage()
        {
            string sLoadPageUrl = "";
            string sSuccessTitle = "";

            try
            {
                // Determine if logging into testing or production web site URL
                if (this.sRunMode.Equals("1"))
                {
                    sLoadPageUrl = webScript.sTestingUrl + webScript.sTestingFileSubmissionJsp;
                    sSuccessTitle = webScript.sTestingFileSubmissionTitle;
                }
                else
                {
                    sLoadPageUrl = webScript.sProductionUrl + webScript.sFileSubmissionJsp;
                    sSuccessTitle = webScript.sFileSubmissionTitle;
                }

              // Log activity to the activity log
              WriteActivityFile("Navigating to JSP URL " + sLoadPageUrl + " for file submission");
              WriteCaptureFile("Navigating to JSP URL " + sLoadPageUrl + " for file submission", WriteCaptureStatus.AppendToWholeFile);


                // Navigate to the JSP file submission page URL, optionally waiting for page to fully load
                ieDriver.NavigateToUrl(sLoadPageUrl, bWaitForPage);
                Thread.Sleep(1000);

                // If not waiting for page to fully load, sleep a little longer for page load
                if (!this.bWaitForPage)
                {
                    Thread.Sleep(2000);
                }


                // Check if the web page URL/location is correct
                string sLocation = ieDriver.GetLocationName();
                // Either the page title or the full URL matching counts as reaching the submission
                // page.
                if ((sLocation.Equals(sSuccessTitle)) || (sLocation.Equals(sLoadPageUrl)))
                {
                  WriteActivityFile("Successfully loaded file submission page " + sLoadPageUrl);
                  WriteCaptureFile("Successfully reached file submission page " + sLoadPageUrl, WriteCaptureStatus.AppendToWholeFile);

                    return true;
                }
                else
                {
                  WriteActivityFile("Failed to reach file submission page " + sLoadPageUrl);
                  WriteCaptureFile("Failed to reach file submission page " + sLoadPageUrl, WriteCaptureStatus.AppendToWholeFile);
                  WriteErrorFile("Failed to reach file submission page " + sLoadPageUrl, PAGE_LOAD_ERROR);

                  return false;
                }
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Could not navigate to JSP URL " + sLoadPageUrl + " for file submission", e);
                return false;
            }
        }


        public void UploadEcsClaimsFiles()
        {
            try
            {
                // Create a count to allow breaking out of a loop
                int iLoop = 0;

                // Open the upload directory and get a list of all the files in it
                DirectoryInfo diEcs = new DirectoryInfo(webScript.sUploadDirectory);
                // The file list is taken once at the start. Every file in the top level of the
                // upload directory is sent, and an empty directory uploads nothing.
                FileInfo[] fileEcs = diEcs.GetFiles("*.*");

                // One dialog searcher is reused for the fallback status window check in every
                // file's polling loop.
                AutoDialog.AutoDialog ad = new AutoDialog.AutoDialog(this, null);
        
                // Loop for each file
                foreach (FileInfo fi in fileEcs)
                {
                    // Get the full path of the upload file
                    string sUploadFileName = fi.FullName;
           
                    // Log file selection activity 
                    WriteActivityFile("Attempting to upload ECS claims file '" + sUploadFileName + "'");
                    WriteCaptureFile("Attempting to upload ECS claims file '" + sUploadFileName + "'", WriteCaptureStatus.AppendToWholeFile);

                    System.Threading.Thread.Sleep(1000);

                    // Watch for the file selection dialog
                    AutoDialog.AutoFileUpload autoUpload = new AutoDialog.AutoFileUpload(this, ieDriver, sUploadFileName);

                    // Set the upload file name into the web site upload file edit box; wait after click
                    WriteCaptureFile("Setting edit box '" + webScript.sUploadFileEditBox + "' to set upload file name '" + sUploadFileName + "'", WriteCaptureStatus.AppendToWholeFile);
                    ieDriver.ClickAndSetEditBox(webScript.sUploadFileEditBox, sUploadFileName);

                    System.Threading.Thread.Sleep(1000);

                    // Wait for the file selection dialog to go away
                    autoUpload.WaitForFileUpload(30);

                    // Click the Upload button; wait for page to open if doing a Submits
                    WriteCaptureFile("Clicking button with '" + webScript.sUploadFileJavaScript + "' to upload file", WriteCaptureStatus.AppendToWholeFile);
                    ieDriver.ClickUnknownButtonWithValue(webScript.sUploadFileJavaScript, bWaitForPage);
                    // Gives the upload servlet time to answer before polling for its confirmation.
                    Thread.Sleep(3000);

                    // If not waiting for page to fully load, sleep a little longer for page load
                    if (!this.bWaitForPage)
                    {
                        Thread.Sleep(2000);
                    }


                    // Title of the upload servlet window
                    string sModalTitle = "";
            
                    // Determine if logging into testing or production web site URL
                    if (this.sRunMode.Equals("1"))
                    {
                        sModalTitle = "https://b2b-mo.svcs.hp.com/WbbsUploadServlet";
                    }
                    else
                    {
                        sModalTitle = "https://www.prod.ebx-eds.com/WbbsUploadServlet";
                    }


                    // Polls up to 20 times, one second apart, for about 20 seconds. Four signs
                    // count as success: a closable status popup, a servlet window with the success
                    // message, a status window behind the page, or a dialog found by caption. The
                    // first one found ends the loop.
                    iLoop = 0;
                    while (iLoop < 20)
                    {
                        // Close any submission status popup window
                        if (ieDriver.CheckForAndCloseNewIeWindow(webScript.sSubmissionStatusTitle))
                        {
                            WriteActivityFile("File " + sUploadFileName + " uploaded successfully");
                            WriteCaptureFile("File " + sUploadFileName + " uploaded successfully", WriteCaptureStatus.AppendToWholeFile);
                            iFilesUploaded++;
                            // A file is deleted only after its upload is confirmed. An unconfirmed
                            // file stays in the directory for the next run and is not counted or
                            // reported as an error.
                            fi.Delete();
                            break;
                        }

                        if (ieDriver.CheckForAndCloseNewIeWindowByTitleAndMessage(sModalTitle, webScript.sSubmissionSuccessMessage))
                        {
                            WriteActivityFile("File " + sUploadFileName + " uploaded successfully");
                            WriteCaptureFile("File " + sUploadFileName + " uploaded successfully", WriteCaptureStatus.AppendToWholeFile);
                            iFilesUploaded++;
                            fi.Delete();
                            break;
                        }


                        // Check for the submission status window behind the page
                        if (ieDriver.LookForIeWindowByTitle(webScript.sSubmissionStatusTitle))
                        {
                            WriteActivityFile("File " + sUploadFileName + " uploaded successfully");
                            WriteCaptureFile("File " + sUploadFileName + " uploaded successfully", WriteCaptureStatus.AppendToWholeFile);
                            iFilesUploaded++;
                            fi.Delete();
                            break;
                        }

                        if (ad.SearchForDialog("Submission Status - Internet Explorer"))
                        {
                            WriteActivityFile("File " + sUploadFileName + " uploaded successfully");
                            WriteCaptureFile("File " + sUploadFileName + " uploaded successfully", WriteCaptureStatus.AppendToWholeFile);
                            iFilesUploaded++;
                            fi.Delete();
                            break;
                        }


                        System.Threading.Thread.Sleep(1000);

                        // Increment the count as a means to break out of the loop in case of errors
                        iLoop++;
                    }
                }

                // Write completion messages to the activity log and capture window
                WriteActivityFile("File upload process complete");
                // The count covers only confirmed uploads, not every file attempted.
                WriteCaptureFile("File upload process completed, " + iFilesUploaded + " files have been uploaded", WriteCaptureStatus.AppendToWholeFile);
            }
            catch (System.Exception e)
            {
                // An exception ends the whole loop, so files after the failing one are not
                // attempted in this run.
                WriteExceptionError("Could not complete file upload process", e);
            }
        }


        public bool LogoutFromWebsite()
        {
            string sLoadUrl = "";

            try
            {
                // Determine if logging into testing or production web site URL
                if (this.sRunMode.Equals("1"))
                {
                    sLoadUrl = webScript.sTestingUrl + webScript.sLogoutJsp;
                }
                else
                {
                    sLoadUrl = webScript.sProductionUrl + webScript.sLogoutJsp;
                }


                // Log logout activity and navigate to the logout JSP file
                WriteActivityFile("Logging out from website");
                WriteCaptureFile("Accessing JSP URL " + sLoadUrl + " to logout from website", WriteCaptureStatus.AppendToWholeFile);
                // Navigates without waiting for the page load, so logout cannot stall the
                // shutdown.
                ieDriver.NavigateToUrl(sLoadUrl, false);
                Thread.Sleep(1000);

                return true;
            }
            catch (System.Exception e)
            {
                WriteExceptionError("Accessing " + sLoadUrl + " to log out from website", e);
                return false;
            }
        }


        public void QuitMedicaidPaWebAgent()
        {
            // The presence of the error file written by the error handlers decides whether the run
            // is reported as successful.
            if (File.Exists("c:\\norrimex\\ecs\\WebEcsError.ccs"))
            {
                WriteCaptureFile("Medicaid PA Web Agent Did NOT Finish Successfully", WriteCaptureStatus.WriteToNorrimexLogAndClose);
            }
            else
            {
                WriteCaptureFile("Medicaid PA Web Agent Finished Successfully", WriteCaptureStatus.WriteToNorrimexLogAndClose);
            }

            // The done file is written last, after the final status has been sent and the capture
            // log closed.
            WriteDoneFile();
        }
    }
}
