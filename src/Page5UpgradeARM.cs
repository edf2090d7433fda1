namespace UpgradeWizard
{
	using System;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Forms;

	using System.Text;
	using System.Text.RegularExpressions;
	using System.IO;

	using Wizard.UI;

	/// <summary>
	/// Page 5 of the upgrader wizard - upgrades the ARM processor.
	/// </summary>
	internal class Page5UpgradeARM : AbortableWizardPage
	{
		/// <summary>
		/// Stream reader to process upgrade file.
		/// </summary>
		private StreamReader		_firmwareStream;

		// true if the DSP bootloader should NOT be updated
		private bool				_skipDSPBootloader;

		/// <summary>
		/// Regular expressions for parsing from the Uniti.
		/// </summary>
		private static readonly Regex[]
			ANY_LINE = {new Regex(".*") };

		#region Construction and Destruction

		/// <summary>
		/// For forms-designer use only.
		/// </summary>
		private Page5UpgradeARM()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		
		/// <summary>
		/// Initialises a new instance of the <see cref="Page5UpgradeARM"/> class
		/// for the specified context.
		/// </summary>
		/// <param name="context">The upgrade context.</param>
		public Page5UpgradeARM(UpgradeContext context)
			: base(context)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Handles the SetActive event of the wizard page.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void Page5UpgradeARM_SetActive(object sender, CancelEventArgs e)
		{
			try
			{
				_context.UnitiIP			= null;		// not using ethernet
				_context.UnitiIPAccessible	= false;

				// Any failure to open is swallowed here and leaves _firmwareStream null, which is
				// tested next.
				_firmwareFile				= _context.FirmwareFileARM.OpenRead();
				_firmwareStream				= new StreamReader(_firmwareFile, Encoding.ASCII);
			}
			catch (Exception)
			{

			}

			// if we couldn't open the file, we can't continue
			if (_firmwareStream == null)
			{
				// With no stream, WizardNext sends the wizard on to Page5aUpgradeARM.
				SetWizardButtons(WizardButtons.Next);
				PressButton(WizardButtons.Next);
				return;
			}

			// Only Cancel is offered while the worker runs; Next comes back in
			// worker_RunWorkerCompleted.
			SetWizardButtons(WizardButtons.Cancel);

			// initialise our upgrade context
			_context.ResetUploadStats();

			_updateUI();

			// start the worker thread off
			_worker					= new BackgroundWorker();
			_worker.WorkerReportsProgress		= true;
			_worker.WorkerSupportsCancellation	= true;
			_worker.DoWork						+= worker_DoWork;
			_worker.ProgressChanged				+= worker_ProgressChanged;
			_worker.RunWorkerCompleted			+= worker_RunWorkerCompleted;

			_worker.RunWorkerAsync();
		}

		/// <summary>
		/// Handles the work done by the <see cref="BackgroundWorker"/>.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/>
		/// instance containing the event data.</param>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Each stage runs only if the one before it returned true.
			BackgroundWorker		worker	= (BackgroundWorker)sender;

			// start the uoload
			if (worker_startUpload(worker))
			{
				// then send the file
				if (worker_uploadFile(worker))
				{
					// and wait while it reboots, if required
					worker_waitForReboot(worker);
				}
			}
		}

		/// <summary>
		/// Starts the upload, sending the "program" (*NVM) command to the unit.
		/// </summary>
		/// <param name="worker">The worker.</param>
		/// <returns>
		/// If sucessful
		/// </returns>
		private bool worker_startUpload(BackgroundWorker worker)
		{
			// If Reprogramming is already Success, no command is sent and the method returns true
			// at once.
			for(int attempt = 0;
				(attempt < 3) && (_context.Reprogramming != ActionState.Success) && (!worker.CancellationPending);
				++attempt)
			{
				// send the command to the unit to start the firmware upgrade process
				// and read until we either see an "ack" or the timer times out
				_context.ComPort.MyWriteLine("*NVM FW_DNLD NEW " + _context.RawProductName + "\r");
				do
				{
					// Pending replies are read again without resending the command; only a Failed
					// or Success result moves on to the next attempt.
					_context.Reprogramming	= _checkIsAck(readComPortUntil(worker, ANY_LINE, 5000));
				}
				while (!worker.CancellationPending && _context.Reprogramming == ActionState.Pending);
			}

			// Reporting 0 refreshes the labels with the new Reprogramming state.
			worker.ReportProgress(0);
			return _context.Reprogramming == ActionState.Success;
		}

		/// <summary>
		/// Uploads the firmware file.
		/// </summary>
		/// <param name="worker">The worker.</param>
		/// <returns><c>true</c> if the file was uploaded.</returns>
		private bool worker_uploadFile(BackgroundWorker worker)
		{
			// One is added to the divisor so an empty file cannot divide by zero; for 1000 bytes
			// with 500 sent, 100 * 500 / 1001 gives 49.
			long			totalLength	= _context.FirmwareFileARM.Length;
			long			sentSoFar	= 0;
			ActionState		passed		= ActionState.Pending;
			string			line;
			string			response;

			// sleep for 5 seconds before attempting to start
			// the firmware download
			Thread.Sleep(5000);

			// Success means the unit sent a pass reply, which ends the send loop even if lines are
			// left; a fail reply also ends it after the current line's retries run out. Reaching
			// the end of the file without a pass returns false.
			while (!worker.CancellationPending &&
				(passed == ActionState.Pending) &&
				((line = _firmwareStream.ReadLine()) != null))
			{
				ActionState			acked		= ActionState.Pending;
				// Retries is reset per line, so the limit of 6 applies to each line, not to the
				// whole file.
				_context.Retries				= 0;
				
				// update progress
				worker.ReportProgress((int)((100 * sentSoFar) / (totalLength + 1)));

				// now send each command
				// and keep waiting
				do
				{
					_context.ComPort.MyWriteLine("*NVM FW_DNLD " + line + "\r");
					response			= readComPortUntil(worker, ANY_LINE, 5000);
					acked				= _checkIsAck(response);
					if (acked == ActionState.Success)
					{
						// "AC" received
						// reset all the counts, as the processor is blocked
						passed			= ActionState.Pending;	
						_context.Retries		= 0;
						// and update the progress
						worker.ReportProgress((int)((100 * sentSoFar) / (totalLength + 1)));
					}
					else
					{
						passed			= _checkIsPass(response);
						if (passed != ActionState.Success)
						{
							++_context.Retries;
							// update the progress
							worker.ReportProgress((int)((100 * sentSoFar) / (totalLength + 1)));

							// Waiting and then discarding input keeps a late reply to the failed
							// send from being taken as the reply to the resend.
							Thread.Sleep(250);
							try
							{
								_context.ComPort.DiscardInBuffer();
							}
							catch (Exception)
							{
							}
						}
					}
				}
				while (!worker.CancellationPending && acked != ActionState.Success && passed != ActionState.Success && _context.Retries < 6);

				// count the characters sent
				sentSoFar				+= (line.Length + 2);
				// update the lines sent
				++_context.LinesSent;

				// we broke the loop without seeing "AC"
				// abort, and tell the user
				if (_context.Retries >= 6)
				{
					--_context.Retries;
					break;
				}
			}

			if (passed == ActionState.Success)
			{
				// all the lines were sent OK
				worker.ReportProgress(100);
			}
			else
			{
				worker.ReportProgress((int)((100 * sentSoFar) / (totalLength + 1)));
			}

			return passed == ActionState.Success;
		}

		/// <summary>
		/// Waits for ARM to reboot.
		/// </summary>
		/// <param name="worker">The worker.</param>
		private void worker_waitForReboot(BackgroundWorker worker)
		{
			Regex			rebootRegex		= new Regex("^#NVM VERSION ([^ ]+).*$");
			string			response;
			int				retries			= 0;

			do
			{
				// send the version query to the unit
				// and wait up to a second for a response
				_context.ComPort.MyWriteLine("*NVM VERSION\r");
				response		= readComPortUntil(worker, ANY_LINE, 1000);
				// No reply counts as a retry without sleeping, since the read itself already
				// waited a second; 120 misses give up after about two minutes.
				if (response == null)
				{
					// no such luck
					++retries;
				}
				else
				{
					Match	rebootMatch		= rebootRegex.Match(response);
					if (rebootMatch.Success)
					{
						// the unit rebooted
						_context.Restarting	= ActionState.Success;
					}
					else
					{
						++retries;
						Thread.Sleep(1000);
					}
				}
			}
			while ((!worker.CancellationPending) && (retries < 120) && (_context.Restarting != ActionState.Success));

			// The bootloader version is asked only after the unit has answered with its version.
			if (!worker.CancellationPending && _context.Restarting == ActionState.Success)
			{
				Regex []	bootloaderRegex		= { new Regex("^#NVM GETDSPBSLVER ([^ ]+).*$") };
				Regex		versionRegex		= new Regex("([0-9]+)\\.[0-9]+\\.[0-9]+");

				// now poll with a query until we get something
				for (retries = 0; (retries < 7) ; ++retries)
				{
					Thread.Sleep(1000);

					_context.ComPort.MyWriteLine("*NVM GETDSPBSLVER\r");
					response		= readComPortUntil(worker, bootloaderRegex, 5000);
					// The bootloader is skipped unless the reply holds a version of the form
					// x.y.z.
					_skipDSPBootloader				= ((response == null) || (!versionRegex.IsMatch(response)));
					// Asking again only follows a reply starting "#NVM GETDSPBSLVER NA"; any other
					// outcome stops after the first try, with at most 7 tries one second apart.
					if (worker.CancellationPending ||
						!_skipDSPBootloader ||
						response == null ||
						!response.StartsWith("#NVM GETDSPBSLVER NA"))
						break;
				}

				if (!_skipDSPBootloader)
				{
					// check if we need to upgrade the bootloader
					// need no upgrade if it's >= 2.0.0
					int			major		= 2;
					// Only the major number is used: "1.4.2" gives 1 and the bootloader page
					// follows, while "2.0.0" or a number that fails to parse skips it.
					_skipDSPBootloader			= !int.TryParse(versionRegex.Match(response).Groups[1].ToString(), out major) || major >= 2;
				}
			}
		}

		/// <summary>
		/// Handles <see cref="BackgroundWorker.RunWorkerCompleted"/> events.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The page moves on by itself only after a run that was neither cancelled nor ended by
			// an exception.
			if (!e.Cancelled && !_context.Cancelled && e.Error == null)
			{
				SetWizardButtons(WizardButtons.Next);
				PressButton(WizardButtons.Next);
			}
		}

		/// <summary>
		/// Handles the ProgressChanged event of the _worker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/>
		/// instance containing the event data.</param>
		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// This handler runs on the UI thread, so the labels can be set directly.
			_context.UploadPercent	= (uint)e.ProgressPercentage;
			_updateUI();
		}

		/// <summary>
		/// Handles the WizardNext event of the _panel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Wizard.UI.WizardPageEventArgs"/>
		/// instance containing the event data.</param>
		private void Page5UpgradeARM_WizardNext(object sender, WizardPageEventArgs e)
		{
			// stop the upgrade process
			if (_firmwareStream == null)
			{
				e.NewPage			= typeof(Page5aUpgradeARM).Name;
				return;
			}
			else
			{
				// Closing and clearing both here makes the next SetActive reopen the file from the
				// first line.
				_firmwareStream.Close();
				_firmwareFile.Close();
				_firmwareStream		= null;
				_firmwareFile		= null;
			}

			// reprogramming failed
			if (_context.Reprogramming != ActionState.Success)
			{
				e.NewPage			= typeof(Page5bUpgradeARM).Name;
				return;
			}

			// restart failed
			if (_context.Restarting != ActionState.Success)
			{
				// Also reached when the file upload fails, because the reboot wait runs only after
				// a successful upload and Restarting is then never set.
				e.NewPage			= typeof(Page5cUpgradeARM).Name;
				return;
			}

			// do we need to upload the CD? its page goes on to the DSP or the streamer
			if (_context.FirmwareFileCD != null)
			{
				e.NewPage			= typeof(Page5yUpgradeCD).Name;
				return;
			}

			// do we need to upload the DSP bootloader?
			if (!_skipDSPBootloader && (_context.FirmwareFileDSPBootloader != null))
			{
				// yes
				e.NewPage			= typeof(Page5zUpgradeDSPBootloader).Name;
				return;
			}

			// do we need to upload the DSP?
			if (_context.FirmwareFileDSP != null)
			{
				// yes
				e.NewPage			= typeof(Page6UpgradeDSP).Name;
				return;
			}

			// streamer is next
			e.NewPage				= typeof(Page7UpgradeStreamer).Name;
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Checks if the response is an "ACK".
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns>
		/// <c>true</c> if the response is an "ACK"; otherwise <c>false</c>.
		/// </returns>
		private ActionState _checkIsAck(string response)
		{
			if (response == null)
			{
				return ActionState.Failed;
			}
			else if (response.Length <= 8 || response.Length >= 16)
			{
				return ActionState.Pending;
			}
			else if (response.Contains("NA") || response.Contains("NC") || response.Contains("NK"))
			{
				return ActionState.Failed;
			}
			else if (response.Contains("AC") ||
					response.Contains("D A") || response.Contains("DA") ||
					response.Contains("CK") || response.Contains("AK"))
			{
				return ActionState.Success;
			}
			else
			{
				return ActionState.Pending;
			}
		}

		/// <summary>
		/// Checks if the response is a "Pass".
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns>
		/// <c>true</c> if the response is a "Pass"; otherwise <c>false</c>.
		/// </returns>
		private ActionState _checkIsPass(string response)
		{
			if (response == null)
			{
				return ActionState.Failed;
			}
			else if (response.Length <= 9 || response.Length >= 17)
			{
				return ActionState.Pending;
			}
			else if (response.Contains("PAS") || response.Contains("PSS") || response.Contains("ASS") ||
					response.Contains(" PA") || response.Contains(" PS") || response.Contains(" AS"))
			{
				return ActionState.Success;
			}
			else if (response.Contains("FAI") || response.Contains("FIL") || response.Contains("AIL") ||
					response.Contains(" FA") || response.Contains(" FI") || response.Contains(" AI") || response.Contains(" FL"))
			{
				return ActionState.Failed;
			}
			else
			{
				return ActionState.Pending;
			}
		}

		/// <summary>
		/// Updates the user-interface.
		/// </summary>
		private void _updateUI()
		{
			_reprogrammingLabel.Text			= LocalisedEnumName.NameForEnum(_context.Reprogramming);
			_uploadingLabel.Text				= String.Format(Properties.Resources.PercentUploadFormat, _context.UploadPercent);
			_restartingLabel.Text				= LocalisedEnumName.NameForEnum(_context.Restarting);
			_linesSentLabel.Text				= _context.LinesSent.ToString();
			_retriesLabel.Text					= _context.Retries.ToString();
		}
		#endregion

		#region Clean-Up

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
			    components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Designer-Generated Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(Page5UpgradeARM));
			this._uploadingLabel = new System.Windows.Forms.Label();
			this._reprogrammingLabel = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.etchedLine1 = new Wizard.Controls.EtchedLine();
			this.label1 = new System.Windows.Forms.Label();
			this._restartingLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this._retriesLabel = new System.Windows.Forms.Label();
			this._linesSentLabel = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Banner
			// 
			resources.ApplyResources(this.Banner, "Banner");
			// 
			// _uploadingLabel
			// 
			resources.ApplyResources(this._uploadingLabel, "_uploadingLabel");
			this._uploadingLabel.Name = "_uploadingLabel";
			// 
			// _reprogrammingLabel
			// 
			resources.ApplyResources(this._reprogrammingLabel, "_reprogrammingLabel");
			this._reprogrammingLabel.Name = "_reprogrammingLabel";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// etchedLine1
			// 
			this.etchedLine1.Edge = Wizard.Controls.EtchEdge.Top;
			resources.ApplyResources(this.etchedLine1, "etchedLine1");
			this.etchedLine1.Name = "etchedLine1";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _restartingLabel
			// 
			resources.ApplyResources(this._restartingLabel, "_restartingLabel");
			this._restartingLabel.Name = "_restartingLabel";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// _retriesLabel
			// 
			resources.ApplyResources(this._retriesLabel, "_retriesLabel");
			this._retriesLabel.Name = "_retriesLabel";
			// 
			// _linesSentLabel
			// 
			resources.ApplyResources(this._linesSentLabel, "_linesSentLabel");
			this._linesSentLabel.Name = "_linesSentLabel";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// Page5UpgradeARM
			// 
			this.Controls.Add(this._retriesLabel);
			this.Controls.Add(this._linesSentLabel);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label8);
			this.Controls.Add(this._restartingLabel);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.etchedLine1);
			this.Controls.Add(this._uploadingLabel);
			this.Controls.Add(this._reprogrammingLabel);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Name = "Page5UpgradeARM";
			resources.ApplyResources(this, "$this");
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page5UpgradeARM_SetActive);
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.Page5UpgradeARM_WizardNext);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this._reprogrammingLabel, 0);
			this.Controls.SetChildIndex(this._uploadingLabel, 0);
			this.Controls.SetChildIndex(this.etchedLine1, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label5, 0);
			this.Controls.SetChildIndex(this._restartingLabel, 0);
			this.Controls.SetChildIndex(this.label8, 0);
			this.Controls.SetChildIndex(this.label7, 0);
			this.Controls.SetChildIndex(this._linesSentLabel, 0);
			this.Controls.SetChildIndex(this._retriesLabel, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Member Variables

		/// <remarks>
		/// Required by the Designer.
		/// </remarks>
		private System.Windows.Forms.Label	_uploadingLabel;
		private System.Windows.Forms.Label	_reprogrammingLabel;
		private System.Windows.Forms.Label	label3;
		private System.Windows.Forms.Label	label2;
		/// <remarks>
		/// Required by the Designer.
		/// </remarks>
		private System.ComponentModel.IContainer components;
		/// <remarks>
		/// Required by the Designer.
		/// </remarks>
		private Wizard.Controls.EtchedLine etchedLine1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label _restartingLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label _retriesLabel;
		private System.Windows.Forms.Label _linesSentLabel;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;

		#endregion
	};
}
