using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IeDriverNs;
using WebEcs;

namespace AutoDialog
{
    /// <summary>
    /// Finds this program's own windows by caption and presses their buttons by text, on the
    /// window's own thread, so worker threads can drive the forms.
    /// </summary>
    public class AutoDialog
    {
        public AutoDialog(WebEcsBase webEcsBaseIn, IeDriver ieDriverIn)
        {
        }

        public bool SearchForDialog(string sCaption)
        {
            return FindDialog(sCaption) != null;
        }

        /// <summary>
        /// Returns false, and presses nothing, when the window or its button is not open.
        /// </summary>
        public bool AutomateDialogButtonEx(string sCaption, string sButtonText)
        {
            Form frmDialog = FindDialog(sCaption);
            Button btnDialog = (frmDialog == null) ? null : FindButton(frmDialog, sButtonText);
            if (btnDialog == null)
            {
                return false;
            }

            frmDialog.Invoke(new MethodInvoker(btnDialog.PerformClick));
            return true;
        }

        Form FindDialog(string sCaption)
        {
            Form[] afrmOpen = new Form[0];
            try
            {
                afrmOpen = new Form[Application.OpenForms.Count];
                ((ICollection)Application.OpenForms).CopyTo(afrmOpen, 0);
            }
            catch (ArgumentException)
            {
                // A form opened meanwhile: this look finds nothing, the next one will
            }

            foreach (Form frmOpen in afrmOpen)
            {
                if ((frmOpen != null) && !frmOpen.IsDisposed && (frmOpen.Text == sCaption))
                {
                    return frmOpen;
                }
            }
            return null;
        }

        Button FindButton(Control ctlParent, string sButtonText)
        {
            foreach (Control ctlChild in ctlParent.Controls)
            {
                Button btnFound = ((ctlChild is Button) && (ctlChild.Text == sButtonText)) ? (Button)ctlChild : FindButton(ctlChild, sButtonText);
                if (btnFound != null)
                {
                    return btnFound;
                }
            }
            return null;
        }

        protected static void StartWatcher(ThreadStart tsWatcher)
        {
            Thread tWatcher = new Thread(tsWatcher);
            tWatcher.IsBackground = true;
            tWatcher.Start();
        }
    }

    /// <summary>
    /// While the agent runs, answers the browser's pop-ups: "Yes" to a security alert, "OK" to a
    /// message box, and "Save" to a file download while a download is awaited.
    /// </summary>
    public class AutoIePopUp : AutoDialog
    {
        public volatile bool bSaveFileDownload = false;

        public AutoIePopUp(WebEcsBase webEcsBaseIn, IeDriver ieDriverIn, string sProcessName, string sProcessHostName)
            : base(webEcsBaseIn, ieDriverIn)
        {
            StartWatcher(new ThreadStart(AnswerPopUps));
        }

        void AnswerPopUps()
        {
            while (true)
            {
                AutomateDialogButtonEx("Security Alert", "Yes");
                AutomateDialogButtonEx("Windows Internet Explorer", "OK");
                if (bSaveFileDownload)
                {
                    AutomateDialogButtonEx("File Download", "Save");
                }
                Thread.Sleep(500);
            }
        }
    }

    /// <summary>
    /// Presses its button on its dialog whenever the dialog shows, until Stop().
    /// </summary>
    public class AutoModalDialog : AutoDialog
    {
        string sDialogTitle;
        string sButtonText;
        volatile bool bStopped = false;

        public AutoModalDialog(WebEcsBase webEcsBaseIn, IeDriver ieDriverIn, string sProcessName, string sProcessHostName, string sDialogTitleIn, string sButtonTextIn)
            : base(webEcsBaseIn, ieDriverIn)
        {
            sDialogTitle = sDialogTitleIn;
            sButtonText = sButtonTextIn;
            StartWatcher(new ThreadStart(PressDialogButton));
        }

        void PressDialogButton()
        {
            while (!bStopped)
            {
                AutomateDialogButtonEx(sDialogTitle, sButtonText);
                Thread.Sleep(500);
            }
        }

        public void Stop()
        {
            bStopped = true;
        }
    }

    public class AutoFileUpload : AutoDialog
    {
        public AutoFileUpload(WebEcsBase webEcsBaseIn, IeDriver ieDriverIn, string sUploadFileName)
            : base(webEcsBaseIn, ieDriverIn)
        {
        }

        /// <summary>
        /// Waits, at most iSeconds, while a file chooser is open.
        /// </summary>
        public void WaitForFileUpload(int iSeconds)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
            while (SearchForDialog("Choose File to Upload") && (DateTime.Now < dtEnd))
            {
                Thread.Sleep(500);
            }
        }
    }

    /// <summary>
    /// Waits, at most iSeconds, for the file to stand complete in the download folder (the
    /// browser keeps a partial download under another name), with the pop-up watcher saving it.
    /// </summary>
    public class AutoFileDownload : AutoDialog
    {
        public bool FileDownloaded = false;

        public AutoFileDownload(WebEcsBase webEcsBaseIn, AutoIePopUp autoIePopUp, string sDownloadDirectory, string sFileName, string sSaveFileName, int iSeconds, int iFileIndex)
            : base(webEcsBaseIn, null)
        {
            string sDownloadFile = Path.Combine(sDownloadDirectory, sSaveFileName);
            DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);

            autoIePopUp.bSaveFileDownload = true;
            while (!(FileDownloaded = File.Exists(sDownloadFile)) && (DateTime.Now < dtEnd))
            {
                Thread.Sleep(500);
            }
            autoIePopUp.bSaveFileDownload = false;
        }
    }
}
