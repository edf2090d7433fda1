/*
 * Shows how far a streamer firmware upgrade got and lets the user retry it or abort. Each time the
 * page becomes active, its SetActive handler reads the shared UpgradeContext passed to the base
 * class and fills the upload and install percentage labels and the firmware file label. Retry
 * sends the wizard back to Page7UpgradeStreamer.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using UpgradeWizard.Properties;

namespace UpgradeWizard
{
    class Page7cUpgradeStreamer : AbortableWizardPage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label _firmwareFileLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label _uploadTitleLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label _percentUploadedLabel;
        private System.Windows.Forms.Label _installedTitleLabel;
        private System.Windows.Forms.Label _percentInstalledLabel;

        #region Constructors
        private Page7cUpgradeStreamer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The context goes to the base class, which exposes it as _context for the SetActive
        /// handler.
        /// </summary>
        public Page7cUpgradeStreamer(UpgradeContext context) : base(context)
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void Page7cUpgradeStreamer_SetActive(object sender, CancelEventArgs e)
        {
            // LinesSent picks the phase: at zero, UploadPercent counts as upload progress, and
            // otherwise upload shows as finished and UploadPercent counts as install progress.
            if (_context.LinesSent == 0)
            {
                // With LinesSent 0 and UploadPercent 40, this shows upload 40 and install 0.
                _percentUploadedLabel.Text = string.Format(Resources.PercentUploadFormat, _context.UploadPercent);
                _percentInstalledLabel.Text = string.Format(Resources.PercentUploadFormat, 0);
            }
            else
            {
                // With LinesSent 12 and UploadPercent 40, this shows upload 100 and install 40,
                // through the same PercentUploadFormat resource.
                _percentUploadedLabel.Text = string.Format(Resources.PercentUploadFormat, 100);
                _percentInstalledLabel.Text = string.Format(Resources.PercentUploadFormat, _context.UploadPercent);
            }
            // Refreshed on every activation, so it follows any change to the context's firmware
            // file.
            _firmwareFileLabel.Text = _context.FirmwareFileStreamer.FullName;
            // Only Retry and Abort are offered, so this page has no Next or Back.
            SetWizardButtons(WizardButtons.Retry | WizardButtons.Abort);
        }

        private void Page7cUpgradeStreamer_WizardRetry(object sender, WizardPageEventArgs e)
        {
            // The target page is named by its type's Name string, so renaming that class changes
            // the value sent here.
            e.NewPage = typeof(Page7UpgradeStreamer).Name;
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on an explicit Dispose, not when disposing is
            // false.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page7cUpgradeStreamer));
            this.label1 = new System.Windows.Forms.Label();
            this._firmwareFileLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._uploadTitleLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._percentUploadedLabel = new System.Windows.Forms.Label();
            this._installedTitleLabel = new System.Windows.Forms.Label();
            this._percentInstalledLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            resources.ApplyResources(this.Banner, "Banner");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _firmwareFileLabel
            // 
            resources.ApplyResources(this._firmwareFileLabel, "_firmwareFileLabel");
            this._firmwareFileLabel.Name = "_firmwareFileLabel";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _uploadTitleLabel
            // 
            resources.ApplyResources(this._uploadTitleLabel, "_uploadTitleLabel");
            this._uploadTitleLabel.Name = "_uploadTitleLabel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _percentUploadedLabel
            // 
            resources.ApplyResources(this._percentUploadedLabel, "_percentUploadedLabel");
            this._percentUploadedLabel.Name = "_percentUploadedLabel";
            // 
            // _installedTitleLabel
            // 
            resources.ApplyResources(this._installedTitleLabel, "_installedTitleLabel");
            this._installedTitleLabel.Name = "_installedTitleLabel";
            // 
            // _percentInstalledLabel
            // 
            resources.ApplyResources(this._percentInstalledLabel, "_percentInstalledLabel");
            this._percentInstalledLabel.Name = "_percentInstalledLabel";
            // 
            // Page7cUpgradeStreamer
            // 
            this.Controls.Add(this._percentInstalledLabel);
            this.Controls.Add(this._installedTitleLabel);
            this.Controls.Add(this._percentUploadedLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._uploadTitleLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._firmwareFileLabel);
            this.Controls.Add(this.label1);
            this.Name = "Page7cUpgradeStreamer";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page7cUpgradeStreamer_SetActive);
            this.WizardRetry += new Wizard.UI.WizardPageEventHandler(this.Page7cUpgradeStreamer_WizardRetry);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this._firmwareFileLabel, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this._uploadTitleLabel, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this._percentUploadedLabel, 0);
            this.Controls.SetChildIndex(this._installedTitleLabel, 0);
            this.Controls.SetChildIndex(this._percentInstalledLabel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
