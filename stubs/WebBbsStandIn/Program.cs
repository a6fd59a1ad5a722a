// Stand-in for the WebBBS claims portal, a server that can't be had here, for running and
// testing the agent. Nothing is canned: users, reports and uploads live in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebBbsStandIn
{
    public class WebBbsServer
    {
        const string SESSION_COOKIE = "WBBSSESSION";
        const string DOWNLOAD_SERVLET = "WbbsDnRetrServlet/";

        int iPort;
        string sDataFolder;
        HttpListener hlListener;
        Thread thWorker;
        volatile bool bRunning;
        // Session id -> user name. Requests are handled one at a time, so no lock is needed.
        Dictionary<string, string> dicSessions = new Dictionary<string, string>();

        public WebBbsServer(int iPort, string sDataFolder)
        {
            this.iPort = iPort;
            this.sDataFolder = sDataFolder;
        }

        public void Start()
        {
            Directory.CreateDirectory(Path.Combine(sDataFolder, "received"));
            hlListener = new HttpListener();
            hlListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            hlListener.Start();
            bRunning = true;
            thWorker = new Thread(Serve);
            thWorker.IsBackground = true;
            thWorker.Start();
        }

        public void Stop()
        {
            bRunning = false;
            try
            {
                hlListener.Close();
            }
            catch (Exception)
            {
            }
        }

        void Serve()
        {
            while (bRunning)
            {
                HttpListenerContext hlcContext;
                try
                {
                    hlcContext = hlListener.GetContext();
                }
                catch (Exception)
                {
                    if (!bRunning)
                    {
                        return;
                    }
                    continue;
                }
                try
                {
                    Handle(hlcContext);
                }
                catch (Exception e)
                {
                    try
                    {
                        SendHtml(hlcContext, 500, Page("Error", "", "<p>" + Html(e.Message) + "</p>"));
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    try
                    {
                        hlcContext.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        void Handle(HttpListenerContext hlcContext)
        {
            HttpListenerRequest hlrRequest = hlcContext.Request;
            string sPath = hlrRequest.Url.AbsolutePath;
            bool bTesting = sPath.StartsWith("/test/");
            string sRest = sPath.Substring(bTesting ? 6 : 1);
            string sPrefix = bTesting ? "EDS WebBBS - " : "HPE WebBBS - ";
            // Links are relative; from a page below the base, climb back up to it first.
            string sUp = "";
            for (int i = sRest.IndexOf('/'); i >= 0; i = sRest.IndexOf('/', i + 1))
            {
                sUp += "../";
            }
            // The real portal keeps its pages under WBBSWeb/; both spellings are served.
            string sRoute = sRest.StartsWith("WBBSWeb/") ? sRest.Substring(8) : sRest;
            string sPage = hlrRequest.Url.Query.TrimStart('?').Split('&')[0];
            bool bPost = hlrRequest.HttpMethod == "POST";

            if (sRoute == "" || sRoute == "WBBSLogin.html" || (sRoute == "j_security_check" && !bPost))
            {
                SendHtml(hlcContext, 200, LoginPage(sUp, ""));
                return;
            }
            if (sRoute == "j_security_check")
            {
                Login(hlcContext, sUp);
                return;
            }
            bool bGuarded = sRoute == "WbbsSessionServlet" || sRoute == "WbbsUploadServlet" || sRoute == "WbbsPswdServlet"
                || sRoute.StartsWith(DOWNLOAD_SERVLET);
            if (!bGuarded)
            {
                SendHtml(hlcContext, 404, Page("Not Found", "", "<p>Not Found</p>"));
                return;
            }
            string sSessionId = GetCookie(hlrRequest, SESSION_COOKIE);
            string sUser;
            if (sSessionId == null || !dicSessions.TryGetValue(sSessionId, out sUser))
            {
                SendHtml(hlcContext, 200, LoginPage(sUp, ""));
                return;
            }

            if (sRoute.StartsWith(DOWNLOAD_SERVLET))
            {
                Download(hlcContext, Uri.UnescapeDataString(sRoute.Substring(DOWNLOAD_SERVLET.Length)));
            }
            else if (sRoute == "WbbsUploadServlet" && bPost)
            {
                Upload(hlcContext);
            }
            else if (sRoute == "WbbsPswdServlet" && bPost)
            {
                ChangePassword(hlcContext, sUp, sPrefix, sUser);
            }
            else if (sRoute == "WbbsSessionServlet" && sPage == "WBBSHome.jsp")
            {
                SendHtml(hlcContext, 200, Page(sPrefix + "Home Page", "", "<h1>WebBBS Home</h1><p>Welcome, " + Html(sUser) + "</p><ul>"
                    + "<li><a href=\"" + sUp + "WbbsSessionServlet?WBBSSubmit.jsp\">File Submission</a></li>"
                    + "<li><a href=\"" + sUp + "WbbsSessionServlet?WBBSRetr.jsp\">File Retrieval</a></li>"
                    + "<li><a href=\"" + sUp + "WbbsSessionServlet?WBBSChangePswd.jsp\">Change Password</a></li>"
                    + "<li><a href=\"" + sUp + "WbbsSessionServlet?WBBSLogout.jsp\">Logout</a></li></ul>"));
            }
            else if (sRoute == "WbbsSessionServlet" && sPage == "WBBSChangePswd.jsp")
            {
                SendHtml(hlcContext, 200, ChangePasswordPage(sUp, sPrefix, ""));
            }
            else if (sRoute == "WbbsSessionServlet" && sPage == "WBBSSubmit.jsp")
            {
                SendHtml(hlcContext, 200, Page(sPrefix + "File Submission", "function UpldFil() { document.forms[0].submit(); }",
                    "<form method=\"post\" enctype=\"multipart/form-data\" action=\"" + sUp + "WbbsUploadServlet\" target=\"_blank\">"
                    + "<input type=\"file\" name=\"FilNam\"> <input type=\"button\" value=\"Submit\" onclick=\"javascript:UpldFil()\"></form>"));
            }
            else if (sRoute == "WbbsSessionServlet" && sPage == "WBBSRetr.jsp")
            {
                SendHtml(hlcContext, 200, RetrievalPage(sUp, sPrefix));
            }
            else if (sRoute == "WbbsSessionServlet" && sPage == "WBBSLogout.jsp")
            {
                dicSessions.Remove(sSessionId);
                hlcContext.Response.AddHeader("Set-Cookie", SESSION_COOKIE + "=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
                SendHtml(hlcContext, 200, LoginPage(sUp, "You have been logged out"));
            }
            else
            {
                SendHtml(hlcContext, 404, Page("Not Found", "", "<p>Not Found</p>"));
            }
        }

        void Login(HttpListenerContext hlcContext, string sUp)
        {
            Dictionary<string, string> dicForm = ReadForm(hlcContext.Request);
            string sName = Field(dicForm, "j_username");
            string[] asUser = FindUser(sName);
            if (asUser == null || asUser[1] != Field(dicForm, "j_password"))
            {
                SendHtml(hlcContext, 200, LoginPage(sUp, "Invalid User Name or Password"));
                return;
            }
            if (Array.IndexOf(asUser, "disabled", 2) >= 0)
            {
                SendHtml(hlcContext, 200, LoginPage(sUp, "Account is disabled"));
                return;
            }
            byte[] abId = new byte[16];
            using (RNGCryptoServiceProvider rngRandom = new RNGCryptoServiceProvider())
            {
                rngRandom.GetBytes(abId);
            }
            string sSessionId = BitConverter.ToString(abId).Replace("-", "");
            dicSessions[sSessionId] = sName;
            bool bExpired = Array.IndexOf(asUser, "expired", 2) >= 0;
            hlcContext.Response.AddHeader("Set-Cookie", SESSION_COOKIE + "=" + sSessionId + "; Path=/");
            hlcContext.Response.AddHeader("Cache-Control", "no-store");
            hlcContext.Response.StatusCode = 302;
            hlcContext.Response.RedirectLocation = sUp + "WbbsSessionServlet?" + (bExpired ? "WBBSChangePswd.jsp" : "WBBSHome.jsp");
        }

        void ChangePassword(HttpListenerContext hlcContext, string sUp, string sPrefix, string sUser)
        {
            Dictionary<string, string> dicForm = ReadForm(hlcContext.Request);
            string[] asUser = FindUser(sUser);
            string sNew = Field(dicForm, "NewPswd");
            string sMessage = "";
            if (asUser == null || asUser[1] != Field(dicForm, "OldPswd"))
            {
                sMessage = "Old Password is incorrect";
            }
            else if (sNew.Length == 0 || Regex.IsMatch(sNew, "\\s"))
            {
                sMessage = "New Password is not valid";
            }
            else if (sNew != Field(dicForm, "NewPswdCheck"))
            {
                sMessage = "New Passwords do not match";
            }
            if (sMessage != "")
            {
                SendHtml(hlcContext, 200, ChangePasswordPage(sUp, sPrefix, sMessage));
                return;
            }
            string sUsersFile = Path.Combine(sDataFolder, "users.txt");
            List<string> alLines = new List<string>();
            foreach (string sLine in File.ReadAllLines(sUsersFile))
            {
                string[] asWords = Words(sLine);
                if (asWords.Length >= 2 && asWords[0] == sUser)
                {
                    List<string> alWords = new List<string>(asWords);
                    alWords[1] = sNew;
                    alWords.RemoveAll(s => s == "expired");
                    alLines.Add(string.Join(" ", alWords));
                }
                else
                {
                    alLines.Add(sLine);
                }
            }
            File.WriteAllLines(sUsersFile, alLines);
            SendHtml(hlcContext, 200, Page(sPrefix + "Change Password",
                "function GoNewPage(sMessage) { location.href = '" + sUp + "WbbsSessionServlet?WBBSHome.jsp'; }",
                "<p>Password Change Successful</p><a href=\"javascript:GoNewPage('Password Change Successful')\">Continue</a>"));
        }

        void Upload(HttpListenerContext hlcContext)
        {
            string sFileName = null;
            byte[] abFile = null;
            Match mBoundary = Regex.Match(hlcContext.Request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (mBoundary.Success)
            {
                byte[] abBody = ReadBody(hlcContext.Request);
                byte[] abDelimiter = Encoding.ASCII.GetBytes("\r\n--" + mBoundary.Groups[1].Value);
                // The first delimiter has no CRLF before it; skip past it.
                int iPos = IndexOf(abBody, Sub(abDelimiter, 2), 0);
                iPos = iPos < 0 ? -1 : iPos + abDelimiter.Length - 2;
                while (iPos >= 0 && iPos + 2 <= abBody.Length && !(abBody[iPos] == '-' && abBody[iPos + 1] == '-'))
                {
                    int iHeadersEnd = IndexOf(abBody, Encoding.ASCII.GetBytes("\r\n\r\n"), iPos);
                    int iNext = iHeadersEnd < 0 ? -1 : IndexOf(abBody, abDelimiter, iHeadersEnd + 4);
                    if (iNext < 0)
                    {
                        break;
                    }
                    string sHeaders = Encoding.UTF8.GetString(abBody, iPos, iHeadersEnd - iPos);
                    Match mName = Regex.Match(sHeaders, "[;\\s]name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                    Match mFile = Regex.Match(sHeaders, "filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                    if (mName.Success && mName.Groups[1].Value == "FilNam" && mFile.Success)
                    {
                        string sName = mFile.Groups[1].Value;
                        sFileName = sName.Substring(sName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                        abFile = new byte[iNext - iHeadersEnd - 4];
                        Array.Copy(abBody, iHeadersEnd + 4, abFile, 0, abFile.Length);
                    }
                    iPos = iNext + abDelimiter.Length;
                }
            }
            if (string.IsNullOrEmpty(sFileName) || sFileName == "." || sFileName == "..")
            {
                SendHtml(hlcContext, 200, Page("Submission Status", "", "<p>Submission Failed: no file was received</p>"));
                return;
            }
            File.WriteAllBytes(Path.Combine(sDataFolder, "received", sFileName), abFile);
            SendHtml(hlcContext, 200, Page("Submission Status", "", "<p>Successfully Submitted</p><p>" + Html(sFileName) + "</p>"));
        }

        void Download(HttpListenerContext hlcContext, string sName)
        {
            string sFile = Path.Combine(sDataFolder, "reports", sName);
            if (sName == "" || sName.IndexOfAny(new char[] { '/', '\\' }) >= 0 || sName.Contains("..") || !File.Exists(sFile))
            {
                SendHtml(hlcContext, 404, Page("Not Found", "", "<p>Not Found</p>"));
                return;
            }
            byte[] abFile = File.ReadAllBytes(sFile);
            HttpListenerResponse hlrResponse = hlcContext.Response;
            hlrResponse.ContentType = "application/octet-stream";
            hlrResponse.AddHeader("Content-Disposition", "attachment; filename=\"" + sName.Replace("\"", "") + "\"");
            hlrResponse.AddHeader("Cache-Control", "no-store");
            hlrResponse.ContentLength64 = abFile.Length;
            hlrResponse.OutputStream.Write(abFile, 0, abFile.Length);
        }

        string RetrievalPage(string sUp, string sPrefix)
        {
            StringBuilder sbRows = new StringBuilder("<tr><th>File Name</th><th>Date</th><th>Size</th></tr>");
            string sReports = Path.Combine(sDataFolder, "reports");
            string[] asFiles = Directory.Exists(sReports) ? Directory.GetFiles(sReports) : new string[0];
            Array.Sort(asFiles, StringComparer.Ordinal);
            foreach (string sFile in asFiles)
            {
                FileInfo fiFile = new FileInfo(sFile);
                sbRows.Append("<tr style=\"display:none\"><td><a href=\"" + Html(sUp + "WBBSWeb/" + DOWNLOAD_SERVLET + Uri.EscapeDataString(fiFile.Name)) + "\">"
                    + Html(fiFile.Name) + "</a></td><td>" + fiFile.LastWriteTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)
                    + "</td><td>" + fiFile.Length + "</td></tr>");
            }
            return Page(sPrefix + "File Retrieval",
                "function ExpandAll() { var aRows = document.getElementsByTagName('tr'); for (var i = 0; i < aRows.length; i++) { aRows[i].style.display = ''; } }",
                "<a href=\"javascript:ExpandAll()\">Expand All</a><table>" + sbRows + "</table>");
        }

        string ChangePasswordPage(string sUp, string sPrefix, string sMessage)
        {
            return Page(sPrefix + "Change Password", "function ValidatePswd() { document.forms[0].submit(); }",
                (sMessage == "" ? "" : "<p>" + Html(sMessage) + "</p>")
                + "<form method=\"post\" action=\"" + sUp + "WbbsPswdServlet\">Old Password <input type=\"password\" name=\"OldPswd\"> "
                + "New Password <input type=\"password\" name=\"NewPswd\"> Confirm <input type=\"password\" name=\"NewPswdCheck\"> "
                + "<input type=\"button\" value=\"Save\" onclick=\"ValidatePswd()\"></form>");
        }

        string LoginPage(string sUp, string sMessage)
        {
            return Page("EBX Login Page", "function ValidateUser() { document.forms[0].submit(); }",
                (sMessage == "" ? "" : "<p>" + Html(sMessage) + "</p>")
                + "<form method=\"post\" action=\"" + sUp + "j_security_check\">User Name <input type=\"text\" name=\"j_username\"> "
                + "Password <input type=\"password\" name=\"j_password\"> <input type=\"submit\" name=\"button\" value=\"Login\"> "
                + "<a href=\"javascript:ValidateUser()\">Login</a></form>");
        }

        static string Page(string sTitle, string sScript, string sBody)
        {
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + Html(sTitle) + "</title><script>" + sScript
                + "</script></head>\n<body>" + sBody + "</body></html>\n";
        }

        static void SendHtml(HttpListenerContext hlcContext, int iStatus, string sHtml)
        {
            byte[] abHtml = Encoding.UTF8.GetBytes(sHtml);
            HttpListenerResponse hlrResponse = hlcContext.Response;
            hlrResponse.StatusCode = iStatus;
            hlrResponse.ContentType = "text/html; charset=utf-8";
            hlrResponse.AddHeader("Cache-Control", "no-store");
            hlrResponse.ContentLength64 = abHtml.Length;
            hlrResponse.OutputStream.Write(abHtml, 0, abHtml.Length);
        }

        // Returns the users.txt words of the named user (name, password, flags), or null.
        string[] FindUser(string sName)
        {
            foreach (string sLine in File.ReadAllLines(Path.Combine(sDataFolder, "users.txt")))
            {
                string[] asWords = Words(sLine);
                if (asWords.Length >= 2 && asWords[0] == sName)
                {
                    return asWords;
                }
            }
            return null;
        }

        static string[] Words(string sLine)
        {
            return sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string GetCookie(HttpListenerRequest hlrRequest, string sName)
        {
            foreach (string sPair in (hlrRequest.Headers["Cookie"] ?? "").Split(';'))
            {
                int iEq = sPair.IndexOf('=');
                if (iEq > 0 && sPair.Substring(0, iEq).Trim() == sName)
                {
                    return sPair.Substring(iEq + 1).Trim();
                }
            }
            return null;
        }

        static Dictionary<string, string> ReadForm(HttpListenerRequest hlrRequest)
        {
            Dictionary<string, string> dicForm = new Dictionary<string, string>();
            foreach (string sPair in Encoding.UTF8.GetString(ReadBody(hlrRequest)).Split('&'))
            {
                int iEq = sPair.IndexOf('=');
                if (iEq > 0)
                {
                    dicForm[WebUtility.UrlDecode(sPair.Substring(0, iEq))] = WebUtility.UrlDecode(sPair.Substring(iEq + 1));
                }
            }
            return dicForm;
        }

        static string Field(Dictionary<string, string> dicForm, string sName)
        {
            string sValue;
            return dicForm.TryGetValue(sName, out sValue) ? sValue : "";
        }

        static byte[] ReadBody(HttpListenerRequest hlrRequest)
        {
            using (MemoryStream msBody = new MemoryStream())
            {
                hlrRequest.InputStream.CopyTo(msBody);
                return msBody.ToArray();
            }
        }

        static int IndexOf(byte[] abHaystack, byte[] abNeedle, int iStart)
        {
            for (int i = iStart; i <= abHaystack.Length - abNeedle.Length; i++)
            {
                int j = 0;
                while (j < abNeedle.Length && abHaystack[i + j] == abNeedle[j])
                {
                    j++;
                }
                if (j == abNeedle.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        static byte[] Sub(byte[] abBytes, int iStart)
        {
            byte[] abSub = new byte[abBytes.Length - iStart];
            Array.Copy(abBytes, iStart, abSub, 0, abSub.Length);
            return abSub;
        }

        static string Html(string sText)
        {
            return WebUtility.HtmlEncode(sText);
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono WebBbsStandIn.exe PORT DATA_FOLDER");
                Environment.Exit(2);
            }
            int iPort = int.Parse(args[0]);
            WebBbsServer wbsServer = new WebBbsServer(iPort, args[1]);
            wbsServer.Start();
            Console.WriteLine("WebBBS stand-in listening on http://127.0.0.1:" + iPort + "/");
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
