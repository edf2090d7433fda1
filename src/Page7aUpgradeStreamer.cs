/*
 * A streamer follow-up page that shows the streamer firmware path and offers only Abort and Retry.
 * Retry goes back to the streamer upload page, using the shared context again.
 */
using System.ComponentModel;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
  class Page7aUpgradeStreamer : AbortableWizardPage
  {
    Page7aUpgradeStreamer() : base()
    {
      InitializeComponent();
    }

    public Page7aUpgradeStreamer(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page7aUpgradeStreamer_SetActive(object sender, CancelEventArgs e)
    {
      // Reads FullName with no null check, so FirmwareFileStreamer has to be set in the context
      // before this page becomes active.
      _firmwareFileLabel.Text = _context.FirmwareFileStreamer.FullName;
      SetWizardButtons(WizardButtons.Abort | WizardButtons.Retry);
    }

    void Page7aUpgradeStreamer_WizardRetry(object sender, WizardPageEventArgs e)
    {
      // Names the target by type, so it stays tied to the Page7UpgradeStreamer class and not to a
      // hard-coded string.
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
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label _firmwareFileLabel;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page7aUpgradeStreamer));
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
      // Page7aUpgradeStreamer
      // 
      Controls.Add(_firmwareFileLabel);
      Controls.Add(label2);
      Controls.Add(label1);
      Name = "Page7aUpgradeStreamer";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page7aUpgradeStreamer_SetActive);
      WizardRetry += new WizardPageEventHandler(Page7aUpgradeStreamer_WizardRetry);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label2, 0);
      Controls.SetChildIndex(this._firmwareFileLabel, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
