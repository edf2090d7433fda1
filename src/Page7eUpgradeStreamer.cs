/*
 * Shows a wizard page made of a banner and one label whose text comes from resources, with only
 * Retry and Abort offered. Retry sends the wizard back to Page7UpgradeStreamer. This page reads no
 * UpgradeContext values itself.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using UpgradeWizard.Properties;

namespace UpgradeWizard
{
    class Page7eUpgradeStreamer : AbortableWizardPage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;

        #region Constructors
        /// <summary>
        /// Builds only the controls and passes no UpgradeContext to the base class.
        /// </summary>
        private Page7eUpgradeStreamer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The context is handed to the base class, and this page does not use it directly.
        /// </summary>
        public Page7eUpgradeStreamer(UpgradeContext context) : base(context)
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void Page7eUpgradeStreamer_SetActive(object sender, CancelEventArgs e)
        {
            // Retry and Abort are the only buttons, as on Page7cUpgradeStreamer.
            SetWizardButtons(WizardButtons.Retry | WizardButtons.Abort);
        }

        private void Page7eUpgradeStreamer_WizardRetry(object sender, WizardPageEventArgs e)
        {
            // Returns to the same page as Retry on Page7cUpgradeStreamer, so both pages restart
            // the streamer upgrade at that step.
            e.NewPage = typeof(Page7UpgradeStreamer).Name;
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page7eUpgradeStreamer));
            this.label1 = new System.Windows.Forms.Label();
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
            // Page7eUpgradeStreamer
            // 
            this.Controls.Add(this.label1);
            this.Name = "Page7eUpgradeStreamer";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page7eUpgradeStreamer_SetActive);
            this.WizardRetry += new Wizard.UI.WizardPageEventHandler(this.Page7eUpgradeStreamer_WizardRetry);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
