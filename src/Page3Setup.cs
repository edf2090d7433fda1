/*
 * Finds the connected device and checks that it can be reached over the network, then decides
 * which wizard page comes next. SetActive clears the results held in the shared _context, reopens
 * the serial port with fixed settings and starts a BackgroundWorker. On the worker thread, the
 * code reads the product name and firmware version, asks the device for its IP address and pings
 * that address, writing each result into _context. Progress reports update the labels on the UI
 * thread. When the worker finishes, the page presses Next, and WizardNext checks the results in a
 * fixed order to choose the page. Back and Retry cancel the worker and close the port.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using UpgradeWizard.Properties;
using System.Net.NetworkInformation;

// Searching for Uniti

namespace UpgradeWizard
{
    public class Page3Setup : BaseWizardPage
    {
        /// <summary>
        /// Serial settings used by SetActive for every new port: 57600 baud, no parity, 8 data bits
        /// and one stop bit, with no handshake.
        /// </summary>
        const int UNITI_BAUD_RATE = 57600;
        const System.IO.Ports.Parity UNITI_PARITY = System.IO.Ports.Parity.None;
        const int UNITI_DATA_BITS = 8;
        const System.IO.Ports.StopBits UNITI_STOP_BITS = System.IO.Ports.StopBits.One;

        /// <summary>
        /// Set by Back and Retry and cleared by SetActive; worker_RunWorkerCompleted checks it so
        /// that a cancelled run never presses Next.
        /// </summary>
        private bool _cancelled;

        private Page3Setup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the controls and passes the shared UpgradeContext to the base page, where
        /// _context and the other pages read and write the results.
        /// </summary>
        public Page3Setup(UpgradeContext context)
        :
            base (context)
        {
            InitializeComponent();
        }

        private void Page3Setup_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel);
            EnableWizardButtons(WizardButtons.Cancel, false);

            _progressBar.Value = 0;
            _progressBar.Minimum = 0;
            _progressBar.Maximum = 100;

            _productModelLabel.Text = "";

            _cancelled = false;

            // UnitiIP must start as null, because worker_getIP stops as soon as it is non-null and
            // WizardNext routes differently for null, Any and None.
            _context.IsLegacySystem = false;
            _context.UnitiIP = null;
            _networkAddressLabel.Text = "";

            // (Re-)open Com Port

            if (_context.ComPort != null &&
                _context.ComPort.IsOpen)
            {
                // Closes the port left open by an earlier visit before a new one replaces it.
                _context.ComPort.Close();
            }

            // Empty values here mean "no response at all" to WizardNext unless the worker fills
            // them in.
            _context.FirmwareVersion = "";
            _context.RawProductName = "";

            _context.ComPort = new MySerialPort(
                _context.ComPortName,
                UNITI_BAUD_RATE,
                UNITI_PARITY,
                UNITI_DATA_BITS,
                UNITI_STOP_BITS);
            _context.ComPort.Handshake = System.IO.Ports.Handshake.None;
            _context.ComPort.NewLine = "\n";

            try
            {
                // If Open throws, no worker starts and the catch block presses Next; WizardNext
                // then finds the port closed and routes to Page3eSetup.
                _context.ComPort.Open();

                // A new worker is made on each visit, and worker_RunWorkerCompleted compares its
                // sender with this field, so completions from earlier workers are ignored.
                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.WorkerSupportsCancellation = true;
                _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                _worker.RunWorkerAsync();
            }
            catch(Exception ex)
            {
                Console.WriteLine("Failed to open COM port: " + ex.Message + "\n" + ex.StackTrace);
                if (ex.InnerException != null && ex.InnerException != ex ) 
                {
                    Console.WriteLine("COM port open inner exception: " + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace);
                }
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
                PressButton(WizardButtons.Next);   
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // The IP stage runs only when product info succeeded. _checkUnitiIPAccessible skips a
            // null or Any address, so the first call pings only an address already set, and the
            // second pings whatever worker_getIP found.
            if (worker_getProductInfo(worker))
            {
                _checkUnitiIPAccessible(worker);

                if (!_context.UnitiIPAccessible)
                {
                    worker_getIP(worker);
                }

                _checkUnitiIPAccessible(worker);
                worker.ReportProgress(100);
            }
        }

        /// <summary>
        /// Returns true only when a product name was kept, firmware versions are available and no
        /// cancellation is pending. configureRequiredMessages runs before the version ping; if it
        /// returned null and the ping did get a response, it runs once more afterwards.
        /// </summary>
        private bool worker_getProductInfo(BackgroundWorker worker)
        {
            // Three dot-separated numbers: "2.1.14" matches, while "2.1" or "2.1.14b" do not.
            Regex versionRegex = new Regex(@"^[0-9]+\.[0-9]+\.[0-9]+$");
            
            bool alreadyConfiguredVersion = false;

            string productName = _context.RawProductName;
            string firmwareVersion = _context.FirmwareVersion;

            alreadyConfiguredVersion = configureRequiredMessages(worker) != null;

            string response = pingForVersion(worker, new PingProgressValue(worker_pingProgress), 15, ref productName, ref firmwareVersion);

            _context.RawProductName = productName;
            _context.FirmwareVersion = firmwareVersion;

            if (response != null && alreadyConfiguredVersion == false)
            {
                configureRequiredMessages(worker);
                alreadyConfiguredVersion = true;
            }

            worker.ReportProgress(20);

            // A known product whose version fails the pattern, or for which no firmware is
            // offered, loses its name; with the version still set, WizardNext routes to
            // Page3fSetup.
            if (_context.FirmwareVersion.Length > 0 && _context.RawProductName.Length > 0)
            {
                // Apparently no firmware available (should be caught by a mismatch in regex)

                if (versionRegex.IsMatch(_context.FirmwareVersion) == false || _context.AvailableFirmwareVersions.Length == 0)
                {
                    Console.WriteLine("Apparently no firmware available for " + _context.RawProductName);
                    _context.RawProductName = "";
                }
            }

            if (alreadyConfiguredVersion)
            {
                // This puts a non-empty resource text in FirmwareVersion, so WizardNext treats the
                // device as unrecognised (Page3fSetup) rather than silent (Page3bSetup).
                if (_context.FirmwareVersion.Length == 0 || _context.RawProductName.Length == 0)
                {
                    Console.WriteLine("Communicated OK but failed to recognise platform");
                    _context.FirmwareVersion = Resources.UnrecognisedFirmware;
                    _context.RawProductName = "";
                }
            }

            return (
                _context.RawProductName.Length > 0 &&
                _context.AvailableFirmwareVersions.Length > 0 && 
                worker.CancellationPending == false);
        }

        /// <summary>
        /// Maps loop counts to percent, with 75 loops as 100; for example 15 gives 15*100/75 = 20.
        /// </summary>
        private int worker_pingProgress(int loopCount)
        {
            return 
                loopCount*100/75;
        }

        private void worker_getIP(BackgroundWorker worker)
        {
            for (int i = 0; i < 60; i++)
            {
                if (worker.CancellationPending || _context.UnitiIP != null)
                {
                    break;
                }

                Regex[] validResponses =
                {
                    new Regex(@"^#NVM GETIP (.*)$"),
                    new Regex(@"^#NVM ERROR: ")
                };

                _context.ComPort.MyWriteLine("*NVM GETIP\r");

                // Waits for either of the two patterns, with a limit of 1000 passed to
                // readComPortUntil.
                string response = readComPortUntil(worker, validResponses, 1000);

                if (response == null)
                {
                    _context.UnitiIP = System.Net.IPAddress.Any; // A network IP of 0.0.0.0 implies ERROR: either a dodgy local or device connection
                }
                else
                {
                    Match mtc = validResponses[0].Match(response);

                    if (mtc.Success == false)
                    {
                        _context.UnitiIP = System.Net.IPAddress.None;
                        break;
                    }

                    string ipStr = mtc.Groups[1].Value;

                    if (ipStr == "NA" || ipStr == "0.0.0.0") // DHCP configured but not yet activated
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                    else
                    {
                        System.Net.IPAddress ipAddress = null;
                        try
                        {
                            ipAddress = System.Net.IPAddress.Parse(ipStr);
                        }
                        catch (System.Exception)
                        {
                        }
                        _context.UnitiIP = ipAddress;
                        break;
                    }
                }

                // Continues from the 20 reported earlier: i = 0 gives 20, and i = 59 gives
                // 74*100/75 = 98, so the value never passes 100.
                worker.ReportProgress((i + 15) * 100 / 75);
            }

            worker.ReportProgress(98);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Back and Retry set _cancelled and drop _worker, so a worker that finishes late, even
            // after the page was entered again, does not advance the wizard.
            if (sender == _worker && _cancelled == false && e.Cancelled == false && _context.Cancelled == false && e.Error == null)
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
                PressButton(WizardButtons.Next);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread and shows values the worker has just written to _context.
            _progressBar.Value = e.ProgressPercentage;
            _productModelLabel.Text = _context.ProductName;
            _networkAddressLabel.Text = _context.UnitiIPString;
        }

        private void Page3Setup_WizardBack(object sender, WizardPageEventArgs e)
        {
            _cancelled = true;

            if (_worker != null)
            {
                _worker.CancelAsync();
                // The worker keeps running until it sees CancellationPending. Only _cancelled and
                // this dropped reference stop its completion from pressing Next.
                _worker = null;
            }

            // Closes the port and drops it, so SetActive builds a fresh one on the next visit.
            if (_context.ComPort != null)
            {
                if (_context.ComPort.IsOpen)
                {
                    _context.ComPort.Close();
                }
                _context.ComPort = null;
            }
        }

        private void Page3Setup_WizardRetry(object sender, WizardPageEventArgs e)
        {
            // Retry does the same cleanup as Back; the page's SetActive then starts everything
            // again.
            Page3Setup_WizardBack(sender, e);
        }

        private void Page3Setup_WizardNext(object sender, WizardPageEventArgs e)
        {
            // The checks run in order, and each earlier failure hides the later ones, so
            // reordering them changes the routing.
            if (_context.ComPort == null || _context.ComPort.IsOpen == false)
            {
                // Open failure

                e.NewPage = typeof(Page3eSetup).Name;
                return;
            }

            if (_context.RawProductName.Length == 0 && _context.FirmwareVersion.Length == 0)
            {
                // No response at all

                e.NewPage = typeof(Page3bSetup).Name;
                return;
            }

            if (_context.RawProductName.Length == 0)
            {
                // Unrecognised response

                e.NewPage = typeof(Page3fSetup).Name;
                return;
            }

            if (_context.AvailableFirmwareVersions.Length == 0)
            {
                e.NewPage = typeof(Page3cSetup).Name;
                return;
            }

            // IPAddress does not overload ==, so these tests compare against the static Any and
            // None objects that worker_getIP assigned.
            if (_context.UnitiIP == System.Net.IPAddress.Any)
            {
                // Possible legacy device

                e.NewPage = typeof(Page3dSetup).Name;
                _context.IsLegacySystem = true;
                _context.UnitiIP = null;
                return;
            }

            if (_context.UnitiIP == System.Net.IPAddress.None)
            {
                // Device obviously not a legacy model based on the firmware version response

                e.NewPage = typeof(Page3gSetup).Name;
                _context.UnitiIP = null;
                return;
            }

            if (_context.UnitiIP != null && _context.UnitiIPAccessible) // all good
            {
                // A single available firmware version leads to Page4aOptions; more than one leads
                // to Page4Options.
                e.NewPage = _context.AvailableFirmwareVersions.Length == 1 ? 
                    typeof(Page4aOptions).Name : 
                    typeof(Page4Options).Name;
                return;
            }

            // The counter stays in _context and is not reset here. The first two unreachable
            // results go to Page3aSetup, and the third goes to Page3gSetup.
            if (++_context.IPAddressAttempts < 3)
            {
                // We could get a better IP address this time

                e.NewPage = typeof(Page3aSetup).Name;
            }
            else
            {
                e.NewPage = typeof(Page3gSetup).Name;
                _context.UnitiIP = null;
            }
        }

        private void _checkUnitiIPAccessible(BackgroundWorker worker)
        {
            // Pings up to 6 times, sleeping 5 seconds after each of the first five failures, and
            // stops on success or cancellation. When the address is null or Any, UnitiIPAccessible
            // keeps its previous value.
            if (_context.UnitiIP != null && _context.UnitiIP != System.Net.IPAddress.Any)
            {
                for (int i = 0; i < 6 && worker.CancellationPending == false; i++)
                {
                    try
                    {
                        using Ping pinger = new Ping();
                        PingReply reply = pinger.Send(_context.UnitiIP);

                        _context.UnitiIPAccessible = reply.Status == IPStatus.Success;
                        if (_context.UnitiIPAccessible == false)
                        {
                            Console.WriteLine("Ping failed: " + reply.Status.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        _context.UnitiIPAccessible = false;
                        Console.WriteLine("Ping threw exception: " + ex.Message);
                    }

                    if (_context.UnitiIPAccessible == true)
                    {
                        break;
                    }
                    else
                    {
                        if (i < 5)  // arbitrary
                        {
                            Console.WriteLine("Waiting 5 seconds and trying ping again");
                            System.Threading.Thread.Sleep(5000);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components only on an explicit Dispose, then lets the base
            // page release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the page events to the handlers above. The bar uses Marquee style, so the Value
        /// set by progress reports does not change what it draws.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page3Setup));
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._productModelLabel = new System.Windows.Forms.Label();
            this._networkAddressLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            resources.ApplyResources(this.Banner, "Banner");
            // 
            // _progressBar
            // 
            resources.ApplyResources(this._progressBar, "_progressBar");
            this._progressBar.Name = "_progressBar";
            this._progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _productModelLabel
            // 
            resources.ApplyResources(this._productModelLabel, "_productModelLabel");
            this._productModelLabel.Name = "_productModelLabel";
            // 
            // _networkAddressLabel
            // 
            resources.ApplyResources(this._networkAddressLabel, "_networkAddressLabel");
            this._networkAddressLabel.Name = "_networkAddressLabel";
            // 
            // Page3Setup
            // 
            this.Controls.Add(this._networkAddressLabel);
            this.Controls.Add(this._productModelLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._progressBar);
            this.Name = "Page3Setup";
            resources.ApplyResources(this, "$this");
            this.WizardBack += new Wizard.UI.WizardPageEventHandler(this.Page3Setup_WizardBack);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page3Setup_SetActive);
            this.WizardRetry += new Wizard.UI.WizardPageEventHandler(this.Page3Setup_WizardRetry);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.Page3Setup_WizardNext);
            this.Controls.SetChildIndex(this._progressBar, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this._productModelLabel, 0);
            this.Controls.SetChildIndex(this._networkAddressLabel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar _progressBar;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private Label _productModelLabel;
        private Label _networkAddressLabel;
    }
}
