/*
 * Every test gets a fresh folder holding a report table page and a status page, and a WebDriver
 * opened on the table page by file URI. Its capture log goes to a StringWriter, so a test can read
 * what the driver logged.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using WebDriverNs;
using Xunit;

namespace MedicaidPa.Tests
{
    // The drivers against a small page of report rows that opens a status window.
    public class DriverTests : IDisposable
    {
        readonly string sFolder = Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid().ToString("N"));
        readonly WebDriver webDriver = new WebDriver();
        readonly StringWriter swCapture = new StringWriter();

        public DriverTests()
        {
            Directory.CreateDirectory(sFolder);
            File.WriteAllText(Path.Combine(sFolder, "status.html"), "<title>Submission Status</title><p>Successfully Submitted</p>");
            File.WriteAllText(Path.Combine(sFolder, "reports.html"), "<title>Reports</title><a href='status.html' target='_blank'>Submit</a><table>"
                + "<tr><td><a href='#'>20261201-0000000001.997</a></td><td>12/02/2026</td></tr>"
                + "<tr><td><a href='#'>20261201-0000000002.835</a></td><td>12/02/2026</td></tr>"
                + "<tr><td><a href='#'>20261201-0000000003.txn</a></td><td>12/03/2026</td></tr>"
                + "<tr><td><a href='#'>20261201-0000000004.TXN</a></td><td>11/02/2026</td></tr>"
                + "<tr style='display:none'><td><a href='#'>20261201-0000000005.ZZZ</a></td><td>12/02/2026</td></tr></table>");
            webDriver.InitializeCaptureLog(new XmlTextWriter(swCapture));
            webDriver.NavigateToUrl(new Uri(Path.Combine(sFolder, "reports.html")).AbsoluteUri, true);
        }

        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        [Fact]
        public void TablePickTakesShownRowsOfWantedTypesAndDates()
        {
            ArrayList alNames = new ArrayList();
            // Only two of the five rows pass: .835 is not a wanted type, the .TXN row's date is
            // not in the list, and the .ZZZ row is hidden. The .txn row passes although .TXN was
            // asked for, so the type check ignores case.
            webDriver.GetFileNamesByTableAndRange(alNames, new ArrayList { ".997", ".TXN", ".ZZZ" }, new ArrayList { "12/02/2026", "12/03/2026" });
            Assert.Equal(new object[] { "20261201-0000000001.997", "20261201-0000000003.txn" }, alNames.ToArray());
        }

        [Fact]
        public void WindowSearchFindsAndClosesTheStatusWindow()
        {
            // The link opens status.html in a new window; the loop polls up to 50 times at 200 ms,
            // ten seconds in all, until a window with that title shows.
            webDriver.ClickLink("Submit");
            for (int i = 0; (i < 50) && !webDriver.LookForIeWindowByTitle("Submission Status"); i++)
            {
                Thread.Sleep(200);
            }
            // A message that is not on the page gives false and leaves the window open, since the
            // next call still finds and closes it. Afterwards the driver is back on the Reports
            // page.
            Assert.False(webDriver.CheckForAndCloseNewIeWindowByTitleAndMessage("Submission Status", "Failed"));
            Assert.True(webDriver.CheckForAndCloseNewIeWindowByTitleAndMessage("Submission Status", "Successfully Submitted"));
            Assert.False(webDriver.LookForIeWindowByTitle("Submission Status"));
            Assert.Equal("Reports", webDriver.GetLocationName());

            // A missing element does not throw; the driver logs it to the capture together with
            // the page title.
            webDriver.SetEditBoxValue("NoSuchBox", "x");
            Assert.Contains("Element 'NoSuchBox' not found on page Reports", swCapture.ToString());
        }
    }
}
