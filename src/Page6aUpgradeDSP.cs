/*
 * One of the pages after the DSP upload. It shows the DSP firmware file path and offers only Abort
 * and Retry. Retry goes back to the DSP upload page, which runs the upload again with the same
 * shared context.
 */
using System.ComponentModel;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
  class Page6aUpgradeDSP : AbortableWizardPage
  {
    Page6aUpgradeDSP() : base()
    {
      InitializeComponent();
    }

    public Page6aUpgradeDSP(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page6aUpgradeDSP_SetActive(object sender, CancelEventArgs e)
    {
      // The null-conditional read makes a missing file show as an empty label instead of throwing.
      _firmwareFileLabel.Text = _context.FirmwareFileDSP?.FullName;
      SetWizardButtons(WizardButtons.Abort | WizardButtons.Retry);
    }

    void Page6aUpgradeDSP_WizardRetry(object sender, WizardPageEventArgs e)
    {
      // The page is chosen by its type name, so renaming Page6UpgradeDSP keeps this link valid.
      e.NewPage = typeof(Page6UpgradeDSP).Name;
    }

    #region Generated Code

    protected override void Dispose( bool disposing )
    {
      if (disposing)
      {
        if(components != null)
          components.Dispose();          
      }
      base.Dispose(disposing);
    }

    private IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label _firmwareFileLabel;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page6aUpgradeDSP));
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this._firmwareFileLabel = new System.Windows.Forms.Label();
      SuspendLayout();
      // Banner
      resources.ApplyResources(Banner, "Banner");
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(label2, "label2");
      label2.Name = "label2";
      // 
      // _firmwareFileLabel
      // 
      resources.ApplyResources(_firmwareFileLabel, "_firmwareFileLabel");
      _firmwareFileLabel.Name = "_firmwareFileLabel";
      // 
      // Page6aUpgradeDSP
      // 
      Controls.Add(_firmwareFileLabel);
      Controls.Add(label2);
      Controls.Add(label1);
      Name = "Page6aUpgradeDSP";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page6aUpgradeDSP_SetActive);
      WizardRetry += new WizardPageEventHandler(Page6aUpgradeDSP_WizardRetry);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label2, 0);
      Controls.SetChildIndex(this._firmwareFileLabel, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
