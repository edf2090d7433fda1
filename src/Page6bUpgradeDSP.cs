/*
 * A DSP follow-up page with only a fixed resource message. It offers Abort and Retry, and Retry
 * returns to the DSP upload page to run the upload again.
 */
using System.ComponentModel;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
  class Page6bUpgradeDSP : AbortableWizardPage
  {
    Page6bUpgradeDSP() : base()
    {
      InitializeComponent();
    }

    public Page6bUpgradeDSP(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page6bUpgradeDSP_SetActive(object sender, CancelEventArgs e)
    {
      // These buttons are set on every activation, so they replace whatever the previous page had
      // enabled.
      SetWizardButtons(WizardButtons.Abort | WizardButtons.Retry);
    }

    void Page6bUpgradeDSP_WizardRetry(object sender, WizardPageEventArgs e)
    {
      // The target is named by type, matching the way the upload page names its follow-up pages.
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

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page6bUpgradeDSP));
      this.label1 = new System.Windows.Forms.Label();
      SuspendLayout();
      // Banner
      resources.ApplyResources(Banner, "Banner");
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // Page6bUpgradeDSP
      // 
      Controls.Add(label1);
      Name = "Page6bUpgradeDSP";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page6bUpgradeDSP_SetActive);
      WizardRetry += new WizardPageEventHandler(Page6bUpgradeDSP_WizardRetry);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.Banner, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
