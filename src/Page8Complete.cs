/*
 * Closing page after a finished upgrade: on each activation it asks the sheet for the Finish
 * button alone. All its text and layout come from the class's resources, applied in
 * InitializeComponent.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

namespace UpgradeWizard
{
    /// <summary>
    /// The last page: the upgrade is complete and the unit can be used. Finish closes the wizard.
    /// </summary>
    class Page8Complete : BaseWizardPage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        public Page8Complete(UpgradeContext context)
            : base(context)
        {
            InitializeComponent();
        }

        private void Page8Complete_SetActive(object sender, CancelEventArgs e)
        {
            // The sheet's buttons are set per page, so this runs each time the page becomes
            // active.
            SetWizardButtons(WizardButtons.Finish);
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources fills the banner, both labels and the page from this class's resource
        /// file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page8Complete));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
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
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // Page8Complete
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "Page8Complete";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page8Complete_SetActive);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
