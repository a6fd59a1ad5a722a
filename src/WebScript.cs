/*
 * Holds the page titles, form field names, messages, script calls, addresses and local directories
 * used elsewhere to work with a web site's login, password change, file submission and file
 * retrieval pages, each as a public string field with a built-in default. InitializeWebScript can
 * replace these defaults from an XML file at a fixed path. It walks the file node by node and
 * hands each start element to ProcessXmlElement. That method compares the element's name with the
 * constant element names and, on a match, stores the element's text in the paired field. Callers
 * should run InitializeWebScript before reading the fields; without that call, or when the file is
 * absent, the defaults stand.
 */
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;
using WebEcs;

namespace WebEcs
{
    /// <summary>
    /// Instance fields only, so each object keeps its own copy of every value, and overrides loaded
    /// into one instance are not seen by another.
    /// </summary>
    public class WebScript
    {
        /// <summary>
        /// Absolute path of the optional settings file; it is fixed at compile time, so moving the
        /// file means changing this constant.
        /// </summary>
        const string MEDICAID_PA_SCRIPT_FILE = "c:\\norrimex\\ecs\\MedicaidPa\\MedicaidPaScript.ccs";
        /// <summary>
        /// Each constant below is the XML element name that overrides one field. ProcessXmlElement
        /// matches with string ==, which is exact and case-sensitive, so an element spelled or
        /// cased differently is silently ignored.
        /// </summary>
        const string SCRIPT_VERSION = "ScriptVersion";
        const string TESTING_URL = "TestingUrl";
        const string PRODUCTION_URL = "ProductionUrl";
        const string TESTING_DOMAIN = "TestingDomain";
        const string PRODUCTION_DOMAIN = "ProductionDomain";
        const string TESTING_HOST = "TestingHost";
        const string PRODUCTION_HOST = "ProductionHost";
        const string USERNAME_EDITBOX = "UsernameEditBox";
        const string PASSWORD_EDITBOX = "PasswordEditBox";
        const string TESTING_LOGIN_BUTTON = "TestingLoginButton";
        const string VALIDATE_USER_JAVA_SCRIPT = "ValidateUserJavaScript";
        const string INVALID_LOGIN_MESSAGE = "InvalidLoginMessage";
        const string ACCOUNT_DISABLED_MESSAGE = "AccountDisabledMessage";
        const string UPLOAD_DIRECTORY = "UploadDirectory";
        const string DOWNLOAD_DIRECTORY = "DownloadDirectory";

        const string CHANGE_PASSWORD_TITLE = "ChangePasswordTitle";
        const string TESTING_CHANGE_PASSWORD_TITLE = "TestingChangePasswordTitle";
        const string OLD_PASSWORD_EDITBOX = "OldPasswordEditBox";
        const string NEW_PASSWORD_EDITBOX = "NewPasswordEditBox";
        const string PASSWORD_CHECK_EDITBOX = "PasswordCheckEditBox";
        const string VALIDATE_PSWD_JAVA_SCRIPT = "ValidatePswdJavaScript";
        const string VALIDATE_PSWD_BUTTON = "ValidatePswdButton";
        const string PSWD_CHANGE_SUCCESS_MESSAGE = "PswdChangeSuccessMessage";
        /// <summary>
        /// This element name fills sGoNewPagePswdJavaScript, whose name does not follow the pattern
        /// the other constant and field pairs use.
        /// </summary>
        const string GO_TO_NEW_PAGE_JAVA_SCRIPT = "GoToNewPageJavaScript";

        const string TESTING_HOME_PAGE_TITLE = "TestingHomePageTitle";
        const string WEB_BBS_HOME_PAGE_TITLE = "WebBbsHomePageTitle";
        const string WEB_BBS_HOME_PAGE_JSP = "WebBbsHomePageJsp";

        const string TESTING_LOGIN_PAGE_URL = "TestingLoginPageUrl";        
        const string WEB_BBS_LOGIN_PAGE_TITLE = "WebBbsLoginPageTitle";
        const string WEB_BBS_LOGIN_PAGE_HTML = "WebBbsLoginPageHtml";        

        const string TESTING_FILE_SUBMISSION_TITLE = "TestingFileSubmissionTitle";
        const string TESTING_FILE_SUBMISSION_JSP = "TestingFileSubmissionJsp";
        const string FILE_SUBMISSION_TITLE = "FileSubmissionTitle";
        const string FILE_SUBMISSION_JSP = "FileSubmissionJsp";

        const string SUBMISSION_STATUS_TITLE = "SubmissionStatusTitle";
        const string SUBMISSION_SUCCESS_MESSAGE = "SubmissionSuccessMessage";

        const string TESTING_FILE_RETRIEVAL_TITLE = "TestingFileRetrievalTitle";
        const string TESTING_FILE_RETRIEVAL_JSP = "TestingFileRetrievalJsp";
        const string FILE_RETRIEVAL_TITLE = "FileRetrievalTitle";
        const string FILE_RETRIEVAL_JSP = "FileRetrievalJsp";

        const string ARCHIVE_RETRIEVAL_JSP = "ArchiveRetrievalJsp";
        const string LOGOUT_JSP = "LogoutJsp";

        const string UPLOAD_FILE_EDIT_BOX = "UploadFileEditBox";
        const string UPLOAD_FILE_JAVA_SCRIPT = "UploadFileJavaScript";
        const string EXPAND_ALL_JAVA_SCRIPT = "ExpandAllJavaScript";
        const string TESTING_FILE_OPTION_TITLE = "TestingFileOptionTitle";
        const string SELECT_FILE_OPTION_TITLE = "SelectFileOptionTitle";
        const string TESTING_ZIP_OPTION_TITLE = "TestingZipOptionTitle";
        const string SELECT_ZIP_OPTION_TITLE = "SelectZipOptionTitle";
        const string RETRIEVE_FILE_SERVLET = "RetrieveFileServlet";


        /// <summary>
        /// Each field starts at the default shown and is overwritten only when the settings file
        /// holds an element with the paired name. Values are stored as read, with no trimming,
        /// parsing or validation, so sVersion stays a string even though its default looks numeric.
        /// </summary>
        public string sVersion = "0";        
        /// <summary>
        /// Testing and production values come in pairs; this class only stores both and does not
        /// choose between them.
        /// </summary>
        public string sTestingUrl = "https://b2b-mo.bes.svcs.hpe.com/";
        public string sProductionUrl = "https://b2b.bes.svcs.hpe.com/";
        public string sTestingDomain = "hpe.com";
        public string sProductionDomain = "hpe.com";
        public string sTestingHost = "b2b-mo.bes.svcs";
        public string sProductionHost = "b2b.bes.svcs";
        public string sUsernameEditBox = "j_username";
        public string sPasswordEditBox = "j_password";
        public string sTestingLoginButton = "button";
        public string sValidateUserJavaScript = "javascript:ValidateUser()";
        public string sInvalidLoginMessage = "Invalid User Name or Password";
        public string sAccountDisabledMessage = "Account is disabled";
        /// <summary>
        /// Both directory defaults end in a backslash. A value from the settings file replaces the
        /// whole string and no separator is added, so an override without a trailing backslash is
        /// kept that way.
        /// </summary>
        public string sUploadDirectory = "c:\\norrimex\\ecs\\MedicaidPa\\Upload\\";
        public string sDownloadDirectory = "c:\\norrimex\\ecs\\MedicaidPa\\Download\\";

        public string sChangePasswordTitle = "HPE WebBBS - Change Password";
        public string sTestingChangePasswordTitle = "EDS WebBBS - Change Password";
        public string sOldPasswordEditBox = "OldPswd";
        public string sNewPasswordEditBox = "NewPswd";
        public string sPasswordCheckEditBox = "NewPswdCheck";
        public string sValidatePswdJavaScript = "ValidatePswd()";
        public string sValidatePswdButton = "Save";
        public string sPswdChangeSuccessMessage = "Password Change Successful";
        public string sGoNewPagePswdJavaScript = "javascript:GoNewPage('Password Change Successful')";

        public string sTestingHomePageTitle = "EDS WebBBS - Home Page";
        public string sWebBbsHomePageTitle = "HPE WebBBS - Home Page";
        public string sWebBbsHomePageJsp = "WBBSWeb/WbbsSessionServlet?WBBSHome.jsp";
        
        public string sTestingLoginPageUrl = "WBBSLogin.html";        
        public string sWebBbsLoginPageTitle = "EBX Login Page";
        public string sWebBbsLoginPageHtml = "WBBSWeb/WBBSLogin.html";

        public string sTestingFileSubmissionTitle = "EDS WebBBS - File Submission";
        /// <summary>
        /// The testing and production submission paths share the same default, as do the retrieval
        /// paths below, yet each can be overridden on its own.
        /// </summary>
        public string sTestingFileSubmissionJsp = "WbbsSessionServlet?WBBSSubmit.jsp";
        public string sFileSubmissionTitle = "HPE WebBBS - File Submission";
        public string sFileSubmissionJsp = "WbbsSessionServlet?WBBSSubmit.jsp";

        public string sSubmissionStatusTitle = "Submission Status";
        public string sSubmissionSuccessMessage = "Successfully Submitted";
        
        public string sTestingFileRetrievalTitle = "EDS WebBBS - File Retrieval";
        public string sTestingFileRetrievalJsp = "WbbsSessionServlet?WBBSRetr.jsp";
        public string sFileRetrievalTitle = "HPE WebBBS - File Retrieval";
        public string sFileRetrievalJsp = "WbbsSessionServlet?WBBSRetr.jsp";
        
        public string sArchiveRetrievalJsp = "WbbsSessionServlet?WBBSArchiveSelect.jsp";
        public string sLogoutJsp = "WbbsSessionServlet?WBBSLogout.jsp";

        public string sUploadFileEditBox = "FilNam";
        public string sUploadFileJavaScript = "javascript:UpldFil()";
        public string sExpandAllJavaScript = "javascript:ExpandAll()";
        public string sTestingFileOptionTitle = "EDS WebBBS User View or Download option";
        public string sSelectFileOptionTitle = "HPE WebBBS User View or Download option";
        public string sTestingZipOptionTitle = "EDS WebBBS User Zip option";
        public string sSelectZipOptionTitle = "HPE WebBBS User Zip option";
        public string sRetrieveFileServlet = "WBBSWeb/WbbsDnRetrServlet/";
        
        /// <summary>
        /// Loads overrides from the settings file into the fields. A malformed file makes the
        /// reader throw an XmlException, which leaves this method after the reader is closed;
        /// fields set from elements before the fault keep their new values. Calling it again
        /// re-reads the file and re-applies whatever overrides it holds.
        /// </summary>
        public void InitializeWebScript()
        {
            // Existence is checked only once; if the file cannot be opened after this point,
            // reading fails with an exception that leaves this method.
            if (File.Exists(MEDICAID_PA_SCRIPT_FILE))
            {
                XmlTextReader xtrReader = new XmlTextReader(MEDICAID_PA_SCRIPT_FILE);
                // With no resolver, the reader does not fetch external resources such as DTDs or
                // entities named in the file.
                xtrReader.XmlResolver = null;

                try
                {
                    // The first node is consumed without inspection. That is normally the XML
                    // declaration; if the file has none, the root element is skipped in the same
                    // way.
                    xtrReader.Read();
                    // Matching ignores depth. Any start element anywhere in the document is
                    // offered to ProcessXmlElement, so an override may sit directly under the root
                    // or deeper, and if the same name occurs twice the later value wins.
                    while (xtrReader.Read())
                    {
                        // IsStartElement first calls MoveToContent, so it skips whitespace,
                        // comments and processing instructions before testing. The node handed on
                        // is the next content node, not necessarily the one Read stopped on.
                        if (xtrReader.IsStartElement())
                        {                        
                            // After a match, ProcessXmlElement leaves the reader on that element's
                            // end tag, so the next Read here moves past it rather than re-reading
                            // the text.
                            ProcessXmlElement(xtrReader);
                        }
                    }
                }
                finally
                {
                    // Closing in finally releases the file handle even when parsing throws.
                    xtrReader.Close();
                }
            }
        }
        /// <summary>
        /// Each test compares the current node name with one constant. After a match the reader
        /// sits on the end tag, whose name equals the matched constant, so later tests in the same
        /// call do not match it again. Example: for &lt;TestingUrl&gt;x&lt;/TestingUrl&gt;, Read
        /// moves onto the text node, ReadString returns "x" and stops at &lt;/TestingUrl&gt;, and
        /// sTestingUrl becomes "x".
        /// </summary>
        public void ProcessXmlElement(XmlTextReader xtrReader)
        {
            if (xtrReader.Name == SCRIPT_VERSION)
            {
                // Read steps from the start tag onto its content, and ReadString collects the text
                // found there. An element written as <X></X> yields an empty string, because the
                // reader lands directly on the end tag.
                xtrReader.Read();
                // The text is taken literally: spaces or line breaks inside the element become
                // part of the value.
                sVersion = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_URL)
            {
                xtrReader.Read();
                sTestingUrl = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_DOMAIN)
            {
                xtrReader.Read();
                sTestingDomain = xtrReader.ReadString();
            }
            if (xtrReader.Name == PRODUCTION_DOMAIN)
            {
                xtrReader.Read();
                sProductionDomain = xtrReader.ReadString();
            }
            if (xtrReader.Name == PRODUCTION_URL)
            {
                xtrReader.Read();
                sProductionUrl = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_HOST)
            {
                xtrReader.Read();
                sTestingHost = xtrReader.ReadString();
            }
            if (xtrReader.Name == PRODUCTION_HOST)
            {
                xtrReader.Read();
                sProductionHost = xtrReader.ReadString();
            }
            if (xtrReader.Name == USERNAME_EDITBOX)
            {
                xtrReader.Read();
                sUsernameEditBox = xtrReader.ReadString();
            }
            if (xtrReader.Name == PASSWORD_EDITBOX)
            {
                xtrReader.Read();
                sPasswordEditBox = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_LOGIN_BUTTON)
            {
                xtrReader.Read();
                sTestingLoginButton = xtrReader.ReadString();
            }
            if (xtrReader.Name == VALIDATE_USER_JAVA_SCRIPT)
            {
                xtrReader.Read();
                sValidateUserJavaScript = xtrReader.ReadString();
            }
            if (xtrReader.Name == INVALID_LOGIN_MESSAGE)
            {
                xtrReader.Read();
                sInvalidLoginMessage = xtrReader.ReadString();
            }
            if (xtrReader.Name == ACCOUNT_DISABLED_MESSAGE)
            {
                xtrReader.Read();
                sAccountDisabledMessage = xtrReader.ReadString();
            }
            // Directory overrides are stored without any check that the path exists or is
            // writable.
            if (xtrReader.Name == UPLOAD_DIRECTORY)
            {
                xtrReader.Read();
                sUploadDirectory = xtrReader.ReadString();
            }
            if (xtrReader.Name == DOWNLOAD_DIRECTORY)
            {
                xtrReader.Read();
                sDownloadDirectory = xtrReader.ReadString();
            }
            if (xtrReader.Name == CHANGE_PASSWORD_TITLE)
            {
                xtrReader.Read();
                sChangePasswordTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_CHANGE_PASSWORD_TITLE)
            {
                xtrReader.Read();
                sTestingChangePasswordTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == OLD_PASSWORD_EDITBOX)
            {
                xtrReader.Read();
                sOldPasswordEditBox = xtrReader.ReadString();
            }
            if (xtrReader.Name == NEW_PASSWORD_EDITBOX)
            {
                xtrReader.Read();
                sNewPasswordEditBox = xtrReader.ReadString();
            }
            if (xtrReader.Name == PASSWORD_CHECK_EDITBOX)
            {
                xtrReader.Read();
                sPasswordCheckEditBox = xtrReader.ReadString();
            }
            if (xtrReader.Name == VALIDATE_PSWD_JAVA_SCRIPT)
            {
                xtrReader.Read();
                sValidatePswdJavaScript = xtrReader.ReadString();
            }
            if (xtrReader.Name == VALIDATE_PSWD_BUTTON)
            {
                xtrReader.Read();
                sValidatePswdButton = xtrReader.ReadString();
            }
            if (xtrReader.Name == PSWD_CHANGE_SUCCESS_MESSAGE)
            {
                xtrReader.Read();
                sPswdChangeSuccessMessage = xtrReader.ReadString();
            }
            if (xtrReader.Name == GO_TO_NEW_PAGE_JAVA_SCRIPT)
            {
                xtrReader.Read();
                sGoNewPagePswdJavaScript = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_HOME_PAGE_TITLE)
            {
                xtrReader.Read();
                sTestingHomePageTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == WEB_BBS_HOME_PAGE_TITLE)
            {
                xtrReader.Read();
                sWebBbsHomePageTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == WEB_BBS_HOME_PAGE_JSP)
            {
                xtrReader.Read();
                sWebBbsHomePageJsp = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_LOGIN_PAGE_URL)
            {
                xtrReader.Read();
                sTestingLoginPageUrl = xtrReader.ReadString();
            }        
            if (xtrReader.Name == WEB_BBS_LOGIN_PAGE_TITLE)
            {
                xtrReader.Read();
                sWebBbsLoginPageTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == WEB_BBS_LOGIN_PAGE_HTML)
            {
                xtrReader.Read();
                sWebBbsLoginPageHtml = xtrReader.ReadString();
            }            
            if (xtrReader.Name == TESTING_FILE_SUBMISSION_TITLE)
            {
                xtrReader.Read();
                sTestingFileSubmissionTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == TESTING_FILE_SUBMISSION_JSP)
            {
                xtrReader.Read();
                sTestingFileSubmissionJsp = xtrReader.ReadString();
            }
            if (xtrReader.Name == FILE_SUBMISSION_TITLE)
            {
                xtrReader.Read();
                sFileSubmissionTitle = xtrReader.ReadString();
            }
            if (xtrReader.Name == FILE_SUBMISSION_JSP)
            {
                xtrReader.Read();
                sFileSubmissionJsp = xtrReader.ReadString();
            }
            if (xtrReader.Name == SUBMISSION_STATUS_TITLE)
            {
                xtrReader.Read();
                sSubmissionStatusTitle = xtrReader.ReadString();
            }  
            if (xtrReader.Name == SUBMISSION_SUCCESS_MESSAGE)
            {
                xtrReader.Read();
                sSubmissionSuccessMessage = xtrReader.ReadString();
            } 
            if (xtrReader.Name == TESTING_FILE_RETRIEVAL_TITLE)
            {
                xtrReader.Read();
                sTestingFileRetrievalTitle = xtrReader.ReadString();
            }             
            if (xtrReader.Name == TESTING_FILE_RETRIEVAL_JSP)
            {
                xtrReader.Read();
                sTestingFileRetrievalJsp = xtrReader.ReadString();
            }    
            if (xtrReader.Name == FILE_RETRIEVAL_TITLE)
            {
                xtrReader.Read();
                sFileRetrievalTitle = xtrReader.ReadString();
            }             
            if (xtrReader.Name == FILE_RETRIEVAL_JSP)
            {
                xtrReader.Read();
                sFileRetrievalJsp = xtrReader.ReadString();
            }     
            if (xtrReader.Name == ARCHIVE_RETRIEVAL_JSP)
            {
                xtrReader.Read();
                sArchiveRetrievalJsp = xtrReader.ReadString();
            }    
            if (xtrReader.Name == LOGOUT_JSP)
            {
                xtrReader.Read();
                sLogoutJsp = xtrReader.ReadString();
            } 
            if (xtrReader.Name == UPLOAD_FILE_EDIT_BOX)
            {
                xtrReader.Read();
                sUploadFileEditBox = xtrReader.ReadString();
            }             
            if (xtrReader.Name == UPLOAD_FILE_JAVA_SCRIPT)
            {
                xtrReader.Read();
                sUploadFileJavaScript = xtrReader.ReadString();
            }      
            if (xtrReader.Name == EXPAND_ALL_JAVA_SCRIPT)
            {
                xtrReader.Read();
                sExpandAllJavaScript = xtrReader.ReadString();
            }      
            if (xtrReader.Name == TESTING_FILE_OPTION_TITLE)
            {
                xtrReader.Read();
                sTestingFileOptionTitle = xtrReader.ReadString();
            }                             
            if (xtrReader.Name == SELECT_FILE_OPTION_TITLE)
            {
                xtrReader.Read();
                sSelectFileOptionTitle = xtrReader.ReadString();
            }      
            if (xtrReader.Name == TESTING_ZIP_OPTION_TITLE)
            {
                xtrReader.Read();
                sTestingZipOptionTitle = xtrReader.ReadString();
            }   
            if (xtrReader.Name == SELECT_ZIP_OPTION_TITLE)
            {
                xtrReader.Read();
                sSelectZipOptionTitle = xtrReader.ReadString();
            }                    
            // This is the last test. Adding a new setting needs a constant, a field with a default
            // and a block like this one, because no table or lookup ties them together.
            if (xtrReader.Name == RETRIEVE_FILE_SERVLET)
            {
                xtrReader.Read();
                sRetrieveFileServlet = xtrReader.ReadString();
            }
        }
    }
}
