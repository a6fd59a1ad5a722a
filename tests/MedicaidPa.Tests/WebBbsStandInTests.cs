using System;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace MedicaidPa.Tests
{
    // Drives the WebBBS stand-in over plain HTTP, the way a browser would.
    public class WebBbsStandInTests : IDisposable
    {
        readonly AgentRun arRun = new AgentRun("demo pw1\nlocked pw2 disabled");
        readonly byte[] abReport = { 0, 13, 10, 45, 45, 255, 65 };
        readonly CookieContainer ccCookies = new CookieContainer();
        readonly string sBase;

        public WebBbsStandInTests()
        {
            File.WriteAllBytes(Path.Combine(arRun.sData, "reports", "20261201-0000000001.835"), abReport);
            sBase = arRun.sBase;
        }

        public void Dispose()
        {
            arRun.Dispose();
        }

        HttpWebResponse Send(string sPath, string sContentType = null, byte[] abBody = null)
        {
            HttpWebRequest hwrRequest = (HttpWebRequest)WebRequest.Create(sBase + sPath);
            hwrRequest.CookieContainer = ccCookies;
            if (abBody != null)
            {
                hwrRequest.Method = "POST";
                hwrRequest.ContentType = sContentType;
                using (Stream sBody = hwrRequest.GetRequestStream())
                {
                    sBody.Write(abBody, 0, abBody.Length);
                }
            }
            return (HttpWebResponse)hwrRequest.GetResponse();
        }

        byte[] Bytes(HttpWebResponse hwrResponse)
        {
            using (hwrResponse)
            using (MemoryStream msBody = new MemoryStream())
            {
                hwrResponse.GetResponseStream().CopyTo(msBody);
                return msBody.ToArray();
            }
        }

        string Text(string sPath, string sContentType = null, byte[] abBody = null)
        {
            return Encoding.UTF8.GetString(Bytes(Send(sPath, sContentType, abBody)));
        }

        string Login(string sUser, string sPassword)
        {
            return Text("j_security_check", "application/x-www-form-urlencoded",
                Encoding.UTF8.GetBytes("j_username=" + sUser + "&j_password=" + sPassword + "&button=Login"));
        }

        [Fact]
        public void LoginReachesHomeAndSessionIsRequired()
        {
            Assert.Contains("<title>EBX Login Page</title>", Text("WbbsSessionServlet?WBBSHome.jsp"));
            Assert.Contains("<title>HPE WebBBS - Home Page</title>", Login("demo", "pw1"));
            Assert.Contains("<title>EDS WebBBS - Home Page</title>", Text("test/WbbsSessionServlet?WBBSHome.jsp"));
        }

        [Theory]
        [InlineData("demo", "wrong", "Invalid User Name or Password")]
        [InlineData("locked", "pw2", "Account is disabled")]
        public void BadLoginIsRefused(string sUser, string sPassword, string sMessage)
        {
            Assert.Contains(sMessage, Login(sUser, sPassword));
            Assert.Contains("<title>EBX Login Page</title>", Text("WbbsSessionServlet?WBBSHome.jsp"));
        }

        [Fact]
        public void UploadIsStoredAndReportIsDownloaded()
        {
            Login("demo", "pw1");
            byte[] abHead = Encoding.ASCII.GetBytes("--XyZ\r\nContent-Disposition: form-data; name=\"FilNam\"; filename=\"C:\\out\\claims.837\"\r\n"
                + "Content-Type: application/octet-stream\r\n\r\n");
            byte[] abTail = Encoding.ASCII.GetBytes("\r\n--XyZ--\r\n");
            byte[] abBody = new byte[abHead.Length + abReport.Length + abTail.Length];
            abHead.CopyTo(abBody, 0);
            abReport.CopyTo(abBody, abHead.Length);
            abTail.CopyTo(abBody, abHead.Length + abReport.Length);
            Assert.Contains("Successfully Submitted", Text("WbbsUploadServlet", "multipart/form-data; boundary=XyZ", abBody));
            Assert.Equal(abReport, File.ReadAllBytes(Path.Combine(arRun.sData, "received", "claims.837")));

            HttpWebResponse hwrResponse = Send("WBBSWeb/WbbsDnRetrServlet/20261201-0000000001.835");
            Assert.Equal("attachment; filename=\"20261201-0000000001.835\"", hwrResponse.Headers["Content-Disposition"]);
            Assert.Equal(abReport, Bytes(hwrResponse));
        }
    }
}
