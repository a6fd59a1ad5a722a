/*
 * Exercises AutoDialog against a real form running on its own STA thread, and the download and
 * upload waits against a temporary folder in which a partial file is renamed to its final name.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AutoDialog;
using Xunit;

namespace MedicaidPa.Tests
{
    public class AutoDialogTests
    {
        [Fact]
        public void ButtonIsPressedOnItsFormsThread()
        {
            Form frmDialog = null;
            int iClickThread = 0;
            ManualResetEvent mreShown = new ManualResetEvent(false);
            // The form runs its own message loop on an STA thread, so a press from the test thread
            // has to reach that loop. The test waits up to 20 seconds for Shown so the window
            // exists before the search.
            Thread tForm = new Thread(delegate ()
            {
                frmDialog = new Form();
                frmDialog.Text = "Test Dialog";
                Button btnPress = new Button();
                btnPress.Text = "Press";
                btnPress.Click += delegate { iClickThread = Thread.CurrentThread.ManagedThreadId; };
                frmDialog.Controls.Add(btnPress);
                frmDialog.Shown += delegate { mreShown.Set(); };
                Application.Run(frmDialog);
            });
            tForm.SetApartmentState(ApartmentState.STA);
            tForm.Start();
            Assert.True(mreShown.WaitOne(20000));

            AutoDialog.AutoDialog autoDialog = new AutoDialog.AutoDialog(null, null);
            // A wrong button caption or a wrong window title gives false; only the matching pair
            // presses the button, whose handler records the thread it ran on.
            Assert.False(autoDialog.AutomateDialogButtonEx("Test Dialog", "Cancel"));
            Assert.False(autoDialog.AutomateDialogButtonEx("Other Dialog", "Press"));
            Assert.True(autoDialog.AutomateDialogButtonEx("Test Dialog", "Press"));
            Assert.Equal(tForm.ManagedThreadId, iClickThread);

            // Close must run on the form's thread; it ends Application.Run, so Join returns.
            frmDialog.Invoke(new MethodInvoker(frmDialog.Close));
            tForm.Join();
        }

        [Fact]
        public void WaitsEndWithTheWholeFileOrTheirTime()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "download-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            // Chromium writes a download under a .crdownload name and renames it when done; the
            // rename after 1.5 s must end the first wait between 1 and 10 seconds.
            File.WriteAllText(Path.Combine(sFolder, "r.997.crdownload"), "report");
            new Thread(delegate ()
            {
                Thread.Sleep(1500);
                File.Move(Path.Combine(sFolder, "r.997.crdownload"), Path.Combine(sFolder, "r.997"));
            }).Start();
            AutoIePopUp autoIePopUp = new AutoIePopUp(null, null, "MedicaidPa.exe", "MedicaidPa.vshost.exe");

            DateTime dtStart = DateTime.Now;
            Assert.True(new AutoFileDownload(null, autoIePopUp, sFolder, "r.997", "r.997", 30, 0).FileDownloaded);
            Assert.InRange((DateTime.Now - dtStart).TotalSeconds, 1, 10);
            Assert.False(new AutoFileDownload(null, autoIePopUp, sFolder, "x.997", "x.997", 2, 1).FileDownloaded);

            dtStart = DateTime.Now;
            new AutoFileUpload(null, null, "r.997").WaitForFileUpload(30);
            Assert.InRange((DateTime.Now - dtStart).TotalSeconds, 0, 2);
            Directory.Delete(sFolder, true);
        }
    }
}
