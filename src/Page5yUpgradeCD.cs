/*
 * Sends a firmware file to the unit's PIC over the serial port one line at a time, then polls the
 * unit until it answers a version query. When the page becomes active it opens the file as ASCII
 * text. If that fails, it moves straight on with Next. Otherwise a background worker runs three
 * steps in order (start handshake, line upload, reboot wait), and each step runs only if the one
 * before it succeeded. The worker writes its results into the shared context, progress reports
 * copy them to the labels on the UI thread, and the Next handler closes the file and picks the
 * following page from those results.
 */
namespace UpgradeWizard;

using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Wizard.Controls;
using Wizard.UI;

internal class Page5yUpgradeCD : AbortableWizardPage
{
    /// <summary>
    /// A single pattern that accepts any text, so the reboot poll takes whatever line arrives
    /// first.
    /// </summary>
    private static readonly Regex[] ANY_LINE = new[] { new Regex(".*") };

    /// <summary>
    /// Stays null when the file could not be opened, and both SetActive and WizardNext branch on
    /// that. WizardNext sets it back to null after closing, so a later activation opens the file
    /// again.
    /// </summary>
    private StreamReader? _firmwareStream;

    private Page5yUpgradeCD()
    {
        InitializeComponent();
    }

    public Page5yUpgradeCD(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Any exception while opening is swallowed. The null reader that remains is how the failure
    /// reaches WizardNext, which routes it to Page5yaUpgradeCD.
    /// </summary>
    private void Page5yUpgradeCD_SetActive(object? sender, CancelEventArgs e)
    {
        try
        {
            _firmwareFile = _context.FirmwareFileCD.OpenRead();
            _firmwareStream = new StreamReader(_firmwareFile, System.Text.Encoding.ASCII);
        }
        catch (Exception)
        {
        }

        if (_firmwareStream == null)
        {
            SetWizardButtons(WizardButtons.Next);
            PressButton(WizardButtons.Next);
        }
        else
        {
            // Only Cancel is offered while the worker runs. The counters are reset and the labels
            // refreshed before the worker starts.
            SetWizardButtons(WizardButtons.Cancel);
            _context.ResetUploadStats();
            _updateUI();

            // DoWork runs on a thread-pool thread, while ProgressChanged and RunWorkerCompleted
            // are raised back on the UI thread that called RunWorkerAsync.
            _worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            _worker.DoWork += worker_DoWork;
            _worker.ProgressChanged += worker_ProgressChanged;
            _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            _worker.RunWorkerAsync();
        }
    }

    private void worker_DoWork(object? sender, DoWorkEventArgs e)
    {
        BackgroundWorker worker = (BackgroundWorker)sender!;

        // The && short-circuits, so lines are sent only after a successful handshake and the
        // reboot wait runs only after every line was accepted.
        if (worker_startUpload(worker) && worker_uploadFile(worker))
        {
            worker_waitForReboot(worker);
        }
    }

    private bool worker_startUpload(BackgroundWorker worker)
    {
        // Each pattern lets any run of 0xff characters trail the reply.
        Regex[] DNLD_OK_OUTCOME = new[] { new Regex("^#NVM PIC_DNLD ACK\xff*$") };
        Regex[] PIC_OK_OUTCOME = new[] { new Regex("^1\xff*$") };
        Regex[] PIC_ERROR_OUTCOME = new[] { new Regex("^3\xff*$") };
        Regex[] PIC_QUIT_OUTCOME = new[] { new Regex(@"^#CD5i h \xff*$") };

        _context.ComPort.MyWriteLine("*NVM PIC_DNLD NEW " + _context.RawProductName + "\r");
        // The unit acknowledges the command, then the PIC says whether it is ready, failed or quit.
        string? response = readComPortUntil(worker, DNLD_OK_OUTCOME, 5000) == null ? null :
            readComPortUntil(worker, new[] { PIC_OK_OUTCOME[0], PIC_ERROR_OUTCOME[0], PIC_QUIT_OUTCOME[0] }, 5000);
        // Only the PIC's "1" counts as success. An error, a quit, or a null from either read marks
        // Reprogramming as Failed.
        _context.Reprogramming = response != null && PIC_OK_OUTCOME[0].IsMatch(response) ? ActionState.Success : ActionState.Failed;
        // Reporting progress is what gets the new Reprogramming state onto its label, because
        // _updateUI runs in the progress handler.
        worker.ReportProgress(0);

        return _context.Reprogramming == ActionState.Success;
    }

    private bool worker_uploadFile(BackgroundWorker worker)
    {
        long firmwareSize = _context.FirmwareFileCD.Length;
        long bytesSent = 0;
        ActionState picStatus = ActionState.Pending;

        Thread.Sleep(5000);
        string? line = null;
        // ReadLine is evaluated last, so no line is consumed once the loop is cancelled or has
        // failed. If the loop stops early, line keeps a non-null value, which the check after the
        // loop relies on.
        while (!worker.CancellationPending &&
            picStatus == ActionState.Pending &&
            (line = _firmwareStream!.ReadLine()) != null)
        {
            // Retries counts attempts for the current line only, because it is reset for each new
            // line.
            _context.Retries = 0;
            // Adding 1 to the size keeps an empty file from dividing by zero. For example, with a
            // 10,000-byte file and 2,500 bytes sent, 250000 / 10001 gives 24 percent.
            worker.ReportProgress((int)((bytesSent * 100) / (firmwareSize + 1)));
            // The line is sent until the PIC takes it with ':'. An error, a bad byte or no answer
            // sends it again, and a quit fails the upload.
            PicErrorCode answer;
            do
            {
                _context.ComPort.MyWriteLine(line + "\r");
                // Waits for one answer byte, polling at most 100 reads (see _waitForPicChar).
                answer = _waitForPicChar(100);
                if (answer == PicErrorCode.PIC_QUIT)
                {
                    picStatus = ActionState.Failed;
                }
                else if (answer != PicErrorCode.PIC_OK)
                {
                    _context.Retries++;
                }
            }
            while (!worker.CancellationPending && answer != PicErrorCode.PIC_OK && answer != PicErrorCode.PIC_QUIT && _context.Retries < 6);
            // Two bytes are added for the line ending that ReadLine removed. The count advances
            // whether or not the line was accepted.
            bytesSent += line.Length + 2;
            _context.LinesSent++;

            if (_context.Retries >= 6)
            {
                // Six failed answers leave Retries at 6. It is stepped back to 5 before leaving,
                // so 5 is the count kept in the context and shown. picStatus stays Pending and
                // line stays non-null, so the upload fails.
                _context.Retries--;
                break;
            }
        }

        // Every line was taken once the file ran out with no failure.
        if (picStatus == ActionState.Pending && line == null)
        {
            picStatus = ActionState.Success;
        }

        if (picStatus == ActionState.Success)
        {
            worker.ReportProgress(100);
        }
        else
        {
            // On failure the last partial percentage is kept, so the result page shows how far the
            // upload got.
            worker.ReportProgress((int)((bytesSent * 100) / (firmwareSize + 1)));
        }

        return picStatus == ActionState.Success;
    }

    /// <summary>
    /// Each query gets one read. A null read or a non-version line counts as one failed poll, and a
    /// non-version line also adds a one-second pause. The poll stops on a version reply, on
    /// cancellation, or after 120 failed polls. Restarting is only ever set to Success here and is
    /// never marked failed.
    /// </summary>
    private void worker_waitForReboot(BackgroundWorker worker)
    {
        // Only whether the match succeeds is used. The captured version text is ignored.
        Regex VERSION_REPLY = new("^#NVM VERSION ([^ ]+).*$");

        int restartTimeout = 0;
        do
        {
            _context.ComPort.MyWriteLine("*NVM VERSION\r");
            string? line = readComPortUntil(worker, ANY_LINE, 1000);
            if (line == null)
            {
                ++restartTimeout;
            }
            else if (VERSION_REPLY.Match(line).Success)
            {
                _context.Restarting = ActionState.Success;
                break;
            }
            else
            {
                ++restartTimeout;
                Thread.Sleep(1000);
            }
        }
        while (!worker.CancellationPending &&
            restartTimeout < 120 &&
            _context.Restarting != ActionState.Success);
    }

    private void worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        // Next is pressed only when the run was not cancelled, the context was not cancelled, and
        // no exception escaped DoWork. Otherwise the page stays where it is.
        if (!e.Cancelled && !_context.Cancelled && e.Error == null)
        {
            SetWizardButtons(WizardButtons.Next);
            PressButton(WizardButtons.Next);
        }
    }

    private void worker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
    {
        // Stores the percentage and then refreshes every label. This is how the LinesSent, Retries
        // and state values that the worker changed become visible.
        _context.UploadPercent = (uint)e.ProgressPercentage;
        _updateUI();
    }

    /// <summary>
    /// Closes the reader and the file and sets both to null before routing, so a retry reopens
    /// them. Reprogramming records only the handshake. After a successful handshake, the route
    /// therefore depends on Restarting, which only the version reply sets: a failed line upload or
    /// a silent reboot both go to Page5ycUpgradeCD. When both succeed, the next page depends on
    /// whether a DSP file is set.
    /// </summary>
    private void Page5yUpgradeCD_WizardNext(object sender, WizardPageEventArgs e)
    {
        if (_firmwareStream == null)
        {
            e.NewPage = typeof(Page5yaUpgradeCD).Name;
        }
        else
        {
            _firmwareStream.Close();
            _firmwareFile!.Close();
            _firmwareStream = null;
            _firmwareFile = null;

            if (_context.Reprogramming != ActionState.Success)
            {
                e.NewPage = typeof(Page5ybUpgradeCD).Name;
            }
            else if (_context.Restarting != ActionState.Success)
            {
                e.NewPage = typeof(Page5ycUpgradeCD).Name;
            }
            else if (_context.FirmwareFileDSP == null)
            {
                e.NewPage = typeof(Page7UpgradeStreamer).Name;
            }
            else
            {
                e.NewPage = typeof(Page6UpgradeDSP).Name;
            }
        }
    }

    /// <summary>
    /// The upload loop treats only PIC_OK and PIC_QUIT specially. Each other value counts as a
    /// retry of the same line.
    /// </summary>
    private enum PicErrorCode
    {
        PIC_OK,         // Read finished, it said ACK
        PIC_TIMEOUT,    // Read timed out
        PIC_ERROR,      // Read finished, it said ERROR
        PIC_QUIT,       // Read finished, it said QUIT
        PIC_INVALID     // Read finished, bad response
    }

    /// <summary>
    /// Skips 0xff bytes with a 50 ms pause between them, and the first other byte decides the
    /// result. Any exception from the read is reported as PIC_ERROR, not as a timeout.
    /// </summary>
    private PicErrorCode _waitForPicChar(int retries)
    {
        PicErrorCode state;
        int ch = -1;

        try
        {
            while (retries-- > 0)
            {
                ch = _context.ComPort.ReadByte();
                if (ch != 0xff)
                {
                    break;
                }
                Thread.Sleep(50);
            }

            // The post-decrement drives retries below zero only if every read returned 0xff. With
            // 100 retries, a byte found on the first read leaves 99, one found on the 100th read
            // leaves 0, and 100 reads of 0xff leave -1.
            if (retries < 0)
            {
                state = PicErrorCode.PIC_TIMEOUT;
            }
            else
            {
                switch (ch)
                {
                    case ':':
                        state = PicErrorCode.PIC_OK;
                        break;
                    case 'P':
                        state = PicErrorCode.PIC_ERROR;
                        break;
                    case 'Q':
                        state = PicErrorCode.PIC_QUIT;
                        break;
                    default:
                        state = PicErrorCode.PIC_INVALID;
                        break;
                }
            }
        }
        catch (Exception)
        {
            state = PicErrorCode.PIC_ERROR;
        }

        return state;
    }

    /// <summary>
    /// Copies the context values onto the labels. It touches controls, so it is called only from
    /// SetActive and ProgressChanged, both of which run on the UI thread.
    /// </summary>
    private void _updateUI()
    {
        _reprogrammingLabel.Text = LocalisedEnumName.NameForEnum(_context.Reprogramming);
        _uploadingLabel.Text = string.Format(Properties.Resources.PercentUploadFormat, _context.UploadPercent);
        _restartingLabel.Text = LocalisedEnumName.NameForEnum(_context.Restarting);
        _linesSentLabel.Text = _context.LinesSent.ToString();
        _retriesLabel.Text = _context.Retries.ToString();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Each control takes its text and layout from the page's resources. The SetActive and
    /// WizardNext handlers are wired here, and the SetChildIndex calls fix the stacking order.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5yUpgradeCD));
        _uploadingLabel = new Label();
        _reprogrammingLabel = new Label();
        label3 = new Label();
        label2 = new Label();
        etchedLine1 = new EtchedLine();
        label1 = new Label();
        _restartingLabel = new Label();
        label5 = new Label();
        _retriesLabel = new Label();
        _linesSentLabel = new Label();
        label7 = new Label();
        label8 = new Label();
        SuspendLayout();

        resources.ApplyResources(Banner, "Banner");
        //
        // _uploadingLabel
        //
        resources.ApplyResources(_uploadingLabel, "_uploadingLabel");
        _uploadingLabel.Name = "_uploadingLabel";
        //
        // _reprogrammingLabel
        //
        resources.ApplyResources(_reprogrammingLabel, "_reprogrammingLabel");
        _reprogrammingLabel.Name = "_reprogrammingLabel";
        //
        // label3
        //
        resources.ApplyResources(label3, "label3");
        label3.Name = "label3";
        //
        // label2
        //
        resources.ApplyResources(label2, "label2");
        label2.Name = "label2";
        //
        // etchedLine1
        //
        etchedLine1.Edge = Wizard.Controls.EtchEdge.Top;
        resources.ApplyResources(etchedLine1, "etchedLine1");
        etchedLine1.Name = "etchedLine1";
        //
        // label1
        //
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        //
        // _restartingLabel
        //
        resources.ApplyResources(_restartingLabel, "_restartingLabel");
        _restartingLabel.Name = "_restartingLabel";
        //
        // label5
        //
        resources.ApplyResources(label5, "label5");
        label5.Name = "label5";
        //
        // _retriesLabel
        //
        resources.ApplyResources(_retriesLabel, "_retriesLabel");
        _retriesLabel.Name = "_retriesLabel";
        //
        // _linesSentLabel
        //
        resources.ApplyResources(_linesSentLabel, "_linesSentLabel");
        _linesSentLabel.Name = "_linesSentLabel";
        //
        // label7
        //
        resources.ApplyResources(label7, "label7");
        label7.Name = "label7";
        //
        // label8
        //
        resources.ApplyResources(label8, "label8");
        label8.Name = "label8";
        //
        // Page5yUpgradeCD
        //
        Controls.Add(_retriesLabel);
        Controls.Add(_linesSentLabel);
        Controls.Add(label7);
        Controls.Add(label8);
        Controls.Add(_restartingLabel);
        Controls.Add(label5);
        Controls.Add(label1);
        Controls.Add(etchedLine1);
        Controls.Add(_uploadingLabel);
        Controls.Add(_reprogrammingLabel);
        Controls.Add(label3);
        Controls.Add(label2);
        Name = "Page5yUpgradeCD";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5yUpgradeCD_SetActive);
        WizardNext += new WizardPageEventHandler(Page5yUpgradeCD_WizardNext);
        Controls.SetChildIndex(Banner, 0);
        Controls.SetChildIndex(label2, 0);
        Controls.SetChildIndex(label3, 0);
        Controls.SetChildIndex(_reprogrammingLabel, 0);
        Controls.SetChildIndex(_uploadingLabel, 0);
        Controls.SetChildIndex(etchedLine1, 0);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(label5, 0);
        Controls.SetChildIndex(_restartingLabel, 0);
        Controls.SetChildIndex(label8, 0);
        Controls.SetChildIndex(label7, 0);
        Controls.SetChildIndex(_linesSentLabel, 0);
        Controls.SetChildIndex(_retriesLabel, 0);
        ResumeLayout(false);
        PerformLayout();
    }

    private IContainer components;
    private Label _uploadingLabel;
    private Label _reprogrammingLabel;
    private Label label3;
    private Label label2;
    private EtchedLine etchedLine1;
    private Label label1;
    private Label _restartingLabel;
    private Label label5;
    private Label _retriesLabel;
    private Label _linesSentLabel;
    private Label label7;
    private Label label8;
}
