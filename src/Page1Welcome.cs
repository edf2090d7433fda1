/*
 * Shows the opening page of the upgrade wizard, with its text and layout read from the page's
 * resources. It has no constructor taking an UpgradeContext, so _context stays null here and
 * nothing on this page may read it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

namespace UpgradeWizard
{
    /// <summary>
    /// The first page: says what the wizard does and what the user needs before starting.
    /// </summary>
    class Page1Welcome : BaseWizardPage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        public Page1Welcome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page is shown; with no Back button the wizard can only move forward
        /// or quit from here.
        /// </summary>
        private void Page1Welcome_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page1Welcome));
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
            // Page1Welcome
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "Page1Welcome";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page1Welcome_SetActive);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
