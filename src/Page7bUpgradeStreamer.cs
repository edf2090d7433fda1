/*
 * A streamer follow-up page with only a fixed resource message. It offers Abort and Retry, and
 * Retry returns to the streamer upload page.
 */
using System.ComponentModel;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
  class Page7bUpgradeStreamer : AbortableWizardPage
  {
    Page7bUpgradeStreamer() : base()
    {
      InitializeComponent();
    }

    public Page7bUpgradeStreamer(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page7bUpgradeStreamer_SetActive(object sender, CancelEventArgs e)
    {
      // These buttons are set again on each activation, so any buttons the previous page enabled
      // are replaced.
      SetWizardButtons(WizardButtons.Abort | WizardButtons.Retry);
    }

    void Page7bUpgradeStreamer_WizardRetry(object sender, WizardPageEventArgs e)
    {
      // Retry always goes to the streamer upload page, as it does on the other streamer follow-up
      // page.
      e.NewPage = typeof(Page7UpgradeStreamer).Name;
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page7bUpgradeStreamer));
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
      // Page7bUpgradeStreamer
      // 
      Controls.Add(label1);
      Name = "Page7bUpgradeStreamer";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page7bUpgradeStreamer_SetActive);
      WizardRetry += new WizardPageEventHandler(Page7bUpgradeStreamer_WizardRetry);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.Banner, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
