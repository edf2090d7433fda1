/*
 * Shows the product, its current firmware and the first available firmware version, then sends the
 * wizard on to the ARM upload page. On every activation SetActive refills the three value labels
 * from the shared UpgradeContext and turns on Back and Next. Back jumps to the connection page,
 * and Next records upgrade 0 in the context before moving on. Target pages are named by their type
 * names, so a class rename keeps the navigation in step.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

// Confirming the only firmware version available

namespace UpgradeWizard
{
    public class Page4aOptions : BaseWizardPage
    {
        /// <summary>
        /// Builds the controls without a context; being private, only this class can use it.
        /// </summary>
        private Page4aOptions()
        {
            InitializeComponent();
        }

        public Page4aOptions(UpgradeContext context)
        :
            base (context)
        {
            InitializeComponent();
        }

        private void Page4aOptions_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            _productLabel.Text = _context.ProductName;
            _currentVersionLabel.Text = _context.FirmwareVersion;
            // Needs at least one available version; position 0 is the same one Next stores in
            // SelectedUpgrade.
            _newVersionLabel.Text = _context.AvailableFirmwareVersions[0].Name;
        }

        private void Page4aOptions_WizardBack(object sender, WizardPageEventArgs e)
        {
            // The page before this one in the sheet's list is not the port page, so Back names it.
            e.NewPage = typeof(Page2Connection).Name;
        }

        private void Page4aOptions_WizardNext(object sender, WizardPageEventArgs e)
        {
            // Stores the position SetActive displayed, so the upload works with the version the
            // user saw.
            _context.SelectedUpgrade = 0;
            e.NewPage = typeof(Page5UpgradeARM).Name;
        }

        #region Component Designer generated code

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page4aOptions));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._productLabel = new System.Windows.Forms.Label();
            this._currentVersionLabel = new System.Windows.Forms.Label();
            this._newVersionLabel = new System.Windows.Forms.Label();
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
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _productLabel
            // 
            resources.ApplyResources(this._productLabel, "_productLabel");
            this._productLabel.Name = "_productLabel";
            // 
            // _currentVersionLabel
            // 
            resources.ApplyResources(this._currentVersionLabel, "_currentVersionLabel");
            this._currentVersionLabel.Name = "_currentVersionLabel";
            // 
            // _newVersionLabel
            // 
            resources.ApplyResources(this._newVersionLabel, "_newVersionLabel");
            this._newVersionLabel.Name = "_newVersionLabel";
            // 
            // Page4aOptions
            // 
            this.Controls.Add(this._newVersionLabel);
            this.Controls.Add(this._currentVersionLabel);
            this.Controls.Add(this._productLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "Page4aOptions";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page4aOptions_SetActive);
            this.WizardBack += new Wizard.UI.WizardPageEventHandler(this.Page4aOptions_WizardBack);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.Page4aOptions_WizardNext);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this._productLabel, 0);
            this.Controls.SetChildIndex(this._currentVersionLabel, 0);
            this.Controls.SetChildIndex(this._newVersionLabel, 0);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private Label _productLabel;
        private Label _currentVersionLabel;
        private Label _newVersionLabel;
    }
}
