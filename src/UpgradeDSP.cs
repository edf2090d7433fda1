/*
 * Wizard page that writes DSP firmware to a device over a serial port on a BackgroundWorker, so
 * the page can keep updating while the work runs. UpgradeDSP_SetActive opens the firmware file,
 * leaves only Cancel enabled and starts the worker. worker_DoWork then runs four stages in order:
 * ping the box, enter upgrade mode, upload in checksummed chunks and commit, then reboot and ping
 * again. Results go into the shared context (Reprogramming, Restarting, Retries, LinesSent,
 * UploadPercent), and progress reaches the page through updateUI. When the worker ends, the page
 * presses Next, and UpgradeDSP_WizardNext reads those results and the firmware file field to
 * choose the next page.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using Wizard.UI;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.IO;
using UpgradeWizard.Objects;
using UpgradeWizard.Properties;

namespace UpgradeWizard
{
    public class UpgradeDSP : AbortableWizardPage
    {
        /// <summary>
        /// Raw bytes read from the file per UPLOADDSPCODE command; the last chunk may be shorter.
        /// </summary>
        private const int DSP_DATA_BUFFER_SIZE = 400;
        /// <summary>
        /// File length taken in UpgradeDSP_SetActive. It is sent as the code size, used as the
        /// progress divisor, and must equal the bytes sent before a commit is tried.
        /// </summary>
        private long _totalBytes = 0;

        protected UpgradeDSP() : base() { }
        protected UpgradeDSP(UpgradeContext context)
            : base(context)
        {

        }

        protected void UpgradeDSP_SetActive(object sender, CancelEventArgs e, FileInfo firmwareFile)
        {
            // A failed open is swallowed; the null check below then moves the wizard on, and
            // UpgradeDSP_WizardNext sends it to the no-file page.
            try
            {
                _firmwareFile = firmwareFile.OpenRead();
                _totalBytes = firmwareFile.Length;
            }
            catch (Exception)
            {
                // Couldn't open firmware file
            }

            if (_firmwareFile == null)
            {
                // Get out of here quick!
                SetWizardButtons(WizardButtons.Next);
                PressButton(WizardButtons.Next);
                return;
            }

            // Next comes back only in worker_RunWorkerCompleted, or in the early exit above.
            SetWizardButtons(WizardButtons.Cancel);
            _context.ResetUploadStats();
            updateUI();

            // Good, we've got a firmware file.  Begin the upgrade
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            // Handlers are attached before RunWorkerAsync; the stages poll CancellationPending and
            // call ReportProgress, which needs the two flags above.
            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Short-circuit evaluation runs each stage only if the one before returned true, so
            // the reboot happens only after a committed upload.
            if (worker_establishComms(worker) && worker_startUpload(worker) && worker_uploadFile(worker))
            {
                worker_reboot(worker);
            }
        }

        private bool worker_establishComms(BackgroundWorker worker)
        {
            // Matches any text, so any reply at all counts as the box being present.
            Regex[] expectedResponses = new Regex[]
            {
				new Regex(".*"),
            };
            // At most 60 pings, each waiting 1000 ms for a reply; a cancel request stops the loop
            // early and leaves the response null.
            int loopCount = 0;
            string response = null;

            // Loop until the box responds
            do
            {
                // See if the box is there
                _context.ComPort.MyWriteLine("*NVM PING\r");
                response = readComPortUntil(worker, expectedResponses, 1000);
                if (worker.CancellationPending)
                {
                    break;
                }
            }
            while (++loopCount < 60 && response == null);

            return response != null;
        }

        private bool worker_startUpload(BackgroundWorker worker)
        {
            Regex failResponse = new Regex("^#NVM ERROR: ");
            // Group 1 is the status word, e.g. "#NVM STARTDSPUPGRADE OK" gives "OK"; the optional
            // trailing token is captured but not read.
            Regex startUpgradeResponse = new Regex("^#NVM STARTDSPUPGRADE +([^ ]+)( +([^ ]+))?");
            Regex[] modeResponses = new Regex[]
            {
                startUpgradeResponse,
				failResponse
            };

            // Ensure the scripts are there
            string response = null;
            // Called up to five times until it returns non-null; its result is then overwritten by
            // the mode reply below.
            for (int retries = 0; retries < 5 && response == null; retries++)
            {
                response = configureRequiredMessages(worker);
            }

            // Set up for the upload
            _context.ComPort.MyWriteLine("*NVM STARTDSPUPGRADE NEW " + _context.RawProductName + "\r");
            response = readComPortUntil(worker, modeResponses, 1000);
            if (response == null)
            {
                // A timeout, an error line or any status other than OK all give Failed, which
                // UpgradeDSP_WizardNext maps to the reprogramming-mode-failed page.
                _context.Reprogramming = ActionState.Failed;
            }
            else
            {
                Match match = startUpgradeResponse.Match(response);
                if (match.Success && match.Groups[1].Value == "OK")
                {
                    _context.Reprogramming = ActionState.Success;
                }
                else
                {
                    _context.Reprogramming = ActionState.Failed;
                }
            }

            worker.ReportProgress(0);
            // A cancel request stops the chain here even if the box accepted upgrade mode.
            return (!worker.CancellationPending) && (_context.Reprogramming == ActionState.Success);
        }

        private bool worker_uploadFile(BackgroundWorker worker)
        {
            Regex failResponse = new Regex("^#NVM ERROR: ");
            Regex setCodeSizeResponse = new Regex("^#NVM SETDSPCODESIZE +([^ ]+)( +([^ ]+))?");
            Regex uploadCodeResponse = new Regex("^#NVM UPLOADDSPCODE +([^ ]+)");
            Regex commitCodeResponse = new Regex("^#NVM COMMITDSPCODE +([^ ]+)( +([^ ]+))?");
            Regex[] setCodeSizeResponses = new Regex[]
            {
                setCodeSizeResponse,
				failResponse
            };
            Regex[] uploadCodeResponses = new Regex[]
            {
                uploadCodeResponse,
				failResponse
            };
            Regex[] commitCodeResponses = new Regex[]
            {
                commitCodeResponse,
				failResponse
            };
            long totalBytesSent = 0;
            ActionState uploadSuccess = ActionState.Pending;

            // We want to send the firmware in smallish chunks
            byte[] data = new byte[DSP_DATA_BUFFER_SIZE];

            // First of all - wait for the DSP to reboot
            Thread.Sleep(5000);
            // A missing or non-OK reply marks the upload Failed, but the chunks are still sent
            // below; that mark only stops the commit step.
            _context.ComPort.MyWriteLine("*NVM SETDSPCODESIZE " + _totalBytes.ToString() + "\r");
            string response = readComPortUntil(worker, setCodeSizeResponses, 1000);
            if (response == null)
            {
                uploadSuccess = ActionState.Failed;
            }
            else
            {
                Match match = setCodeSizeResponse.Match(response);
                if (!match.Success || match.Groups[1].Value != "OK")
                {
                    uploadSuccess = ActionState.Failed;
                }
            }

            // Get the next chunk of data and upload
            int dataRead;
            // Read returns 0 at end of file, which ends the loop, so dataRead rather than
            // data.Length sets the length and checksum range of a short last chunk.
            while (!worker.CancellationPending && (dataRead = _firmwareFile.Read(data, 0, data.Length)) != 0)
            {
                bool uploadedChunk = false;
                // Fields are the file offset, the byte count, the encoded data and the CRC; the
                // second full chunk starts "*NVM UPLOADDSPCODE 400 400 ".
                string encodedData = string.Format("*NVM UPLOADDSPCODE {0} {1} {2} {3}\r",
                    totalBytesSent, dataRead, ToHex.Convert(data, 0, (uint)dataRead), CRC.Calculate(data, 0, (uint)dataRead));

                // Retries counts attempts for this chunk only.
                _context.Retries = 0;
                // The +1 avoids division by zero for an empty file and keeps the value under 100
                // until the commit: 400 bytes of 1000 gives 40000 / 1001 = 39.
                worker.ReportProgress((int)((totalBytesSent * 100) / (_totalBytes + 1)));
                do
                {
                    // We send the whole lot in chunks to overcome stupid FEC limitations.
                    int encodedDataLength = encodedData.Length;
                    int sentChars;
                    // The line goes out in 100-character pieces. For length 250, pieces 0-99 and
                    // 100-199 are written, the loop ends at 300, the step back gives 200, and the
                    // last 50 characters go with the line ending. For 100 characters or fewer the
                    // loop is skipped and the whole line is sent at once.
                    for (sentChars = 100; sentChars < encodedDataLength; sentChars = sentChars + 100)
                    {
                        _context.ComPort.MyWrite(encodedData.Substring(sentChars - 100, 100));
                        _context.ComPort.BaseStream.Flush();
                    }
                    sentChars -= 100;
                    _context.ComPort.MyWriteLine(encodedData.Substring(sentChars, encodedDataLength - sentChars));
                    _context.ComPort.BaseStream.Flush();

                    // See what response the box sends back
                    response = readComPortUntil(worker, uploadCodeResponses, 1000);
                    if (response != null)
                    {
                        Match match = uploadCodeResponse.Match(response);
                        uploadedChunk = match.Success && match.Groups[1].Value == "OK";
                    }

                    // After a failed attempt it waits 250 ms and empties the input buffer, so a
                    // late reply is not read as the answer to the resend.
                    if (!uploadedChunk)
                    {
                        _context.Retries++;
                        Thread.Sleep(250);
                        try
                        {
                            _context.ComPort.DiscardInBuffer();
                        }
                        catch (Exception)
                        {
                            // Lots of exceptions seem to happen here, BUT it doesn't
                            // crash the app
                        }
                    }
                }
                // Each chunk gets at most six attempts.
                while ((!worker.CancellationPending) &&
                        !uploadedChunk &&
                         _context.Retries < 6);

                // Add the amount of data sent
                totalBytesSent += dataRead;

                // Count the number of newlines in this block
                for (int i = 0; i < dataRead; i++)
                {
                    // 0x0a bytes are counted once per chunk, however many attempts it took.
                    if (data[i] == 0x0a)
                    {
                        _context.LinesSent++;
                    }
                }

                // If we reached the maximum number of retries, we obviously have a problem
                if (_context.Retries >= 6)
                {
                    // The context keeps a Retries value of 5 when the upload is given up.
                    _context.Retries--;
                    uploadSuccess = ActionState.Failed;
                    break;
                }
            }

            // Now tell the box that we need to commit the code
            if (uploadSuccess != ActionState.Failed && totalBytesSent == _totalBytes)
            {
                // Reached only when no failure was marked and every byte of the file went out, so
                // a cancelled or short upload skips to the progress report. The box is expected to
                // send READYFORCOMMIT on its own within 60 s; a FAULT reply or a timeout fails the
                // upload.
                Regex readyForCommitResponse = new Regex("^#NVM READYFORCOMMIT OK");
                Regex[] readyForCommitResponses = new Regex[]{
                    readyForCommitResponse,
                    new Regex("^#NVM READYFORCOMMIT FAULT ([^ ]+)")
                };
                response = readComPortUntil(worker, readyForCommitResponses, 60000);
                if (response == null || !readyForCommitResponse.IsMatch(response))
                {
                    uploadSuccess = ActionState.Failed;
                }
                else
                {
                    // Only an OK reply to the commit gives Success, the only value that lets
                    // worker_DoWork go on to the reboot.
                    _context.ComPort.MyWriteLine("*NVM COMMITDSPCODE\r");
                    response = readComPortUntil(worker, commitCodeResponses, 60000);
                    if (response != null)
                    {
                        Match match = commitCodeResponse.Match(response);
                        if (match.Success && match.Groups[1].Value == "OK")
                        {
                            uploadSuccess = ActionState.Success;
                        }
                        else
                        {
                            uploadSuccess = ActionState.Failed;
                        }
                    }
                    else
                    {
                        uploadSuccess = ActionState.Failed;
                    }
                }

                // 100% is reported only on the commit path; otherwise the partial percentage
                // stands.
                worker.ReportProgress(100);
            }
            else
            {
                worker.ReportProgress((int)((totalBytesSent * 100) / (_totalBytes + 1)));
            }

            return uploadSuccess == ActionState.Success;
        }

        private void worker_reboot(BackgroundWorker worker)
        {
            // Unlike the other patterns this one has no ^, so it matches anywhere in the line.
            Regex rebootResponse = new Regex("#NVM REBOOT[ ]+([^ ]+)");
            int loopCount = 0;
            string productName = "";
            string firmwareVersion = "";

            _context.ComPort.MyWriteLine("*NVM REBOOT\r");
            string response = readComPortUntil(worker, new Regex[] { 
                rebootResponse,
                new Regex("#NVM ERROR: .*") 
            }, 5000);
            // A timeout and an OK reply both leave Restarting Pending, which starts the polling
            // below; only a non-OK REBOOT status or an error line sets Failed and skips the
            // polling.
            if (response == null)
            {
                _context.Restarting = ActionState.Pending;
            }
            else
            {
                Match match = rebootResponse.Match(response);
                if (match.Success && match.Groups[1].Value == "OK")
                {
                    _context.Restarting = ActionState.Pending;
                }
                else
                {
                    _context.Restarting = ActionState.Failed;
                }
            }

            worker.ReportProgress(100);

            // Wait for it to power down before searching
            if (_context.Restarting == ActionState.Pending)
            {
                Thread.Sleep(5000);
            }

            response = null;
            // Each pass calls pingForVersion with a count of 1, and any reply means the box is
            // back. After 31 passes with no reply, loopCount > 30 sets Failed and ends the loop. A
            // cancel request exits with Restarting still Pending.
            while ((!worker.CancellationPending) &&
                    _context.Restarting == ActionState.Pending &&
                    response == null)
            {

                response = pingForVersion(worker, new PingProgressValue(worker_pingProgress), 1, ref productName, ref firmwareVersion);
                if (response != null)
                {
                    _context.Restarting = ActionState.Success;
                }
                else
                {
                    loopCount++;
                    if (loopCount > 30)
                    {
                        _context.Restarting = ActionState.Failed;
                    }
                }
            }
        }

        /// <summary>
        /// Callback given to pingForVersion: a count above 3 marks Restarting as Success, and it
        /// always returns 100.
        /// </summary>
        private int worker_pingProgress(int loopCount)
        {
            if (loopCount > 3)
            {
                _context.Restarting = ActionState.Success;
            }
            return 100;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Failed stages raise no exception, so a failed upgrade still moves on here and
            // UpgradeDSP_WizardNext picks the failure page. Only a cancel or an error leaves the
            // page waiting with Cancel enabled.
            if (!e.Cancelled && !_context.Cancelled && e.Error == null)
            {
                // All done - progress to the next page
                SetWizardButtons(WizardButtons.Next);
                PressButton(WizardButtons.Next);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Copies the worker's percentage into the context, then refreshes the page through
            // updateUI.
            _context.UploadPercent = (uint)e.ProgressPercentage;
            updateUI();
        }

        /// <summary>
        /// Checks run in order: no file, then upgrade mode, then restart. This class sets
        /// Restarting to Success only during the reboot step that follows a committed upload, so a
        /// failed upload and a failed restart both lead to uploadFailedPage.
        /// </summary>
        protected void UpgradeDSP_WizardNext(WizardPageEventArgs e, string noFilePage, string reprogrammingModeFailedPage, string uploadFailedPage, string successPage)
        {
            // Get the exact wizard page to go to
            if (_firmwareFile == null)
            {
                e.NewPage = noFilePage;
                return;
            }

            // Closing the stream and setting the field to null ensures a later visit to this page
            // reopens the file.
            _firmwareFile.Close();
            _firmwareFile = null;
            if (_context.Reprogramming != ActionState.Success)
            {
                e.NewPage = reprogrammingModeFailedPage;
                return;
            }

            if (_context.Restarting != ActionState.Success)
            {
                e.NewPage = uploadFailedPage;
                return;
            }

            e.NewPage = successPage;
        }

        /// <summary>
        /// Hook for subclasses, called from UpgradeDSP_SetActive and on each progress report; it
        /// does nothing here.
        /// </summary>
        protected virtual void updateUI()
        {
        }
    }
}
