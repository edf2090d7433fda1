/*
 * Shows the page for a reply from the unit that was not recognised, with the text that was read as
 * its firmware version shown in a label. Each activation copies that text from the shared context,
 * so a retry that lands here again shows the newest value. Back leads to the port choice and Retry
 * to the setup page.
 */
using System.ComponentModel;
using Wizard.UI;

namespace UpgradeWizard
{
  /// <summary>
  /// Setup failure page: the unit replied but the reply was not recognised; shows what was read as
  /// the firmware version. Retry searches again.
  /// </summary>
  class Page3fSetup : BaseWizardPage
  {
    Page3fSetup() : base()
    {
      InitializeComponent();
    }

    public Page3fSetup(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page3fSetup_SetActive(object sender, CancelEventArgs e)
    {
      SetWizardButtons(WizardButtons.Back | WizardButtons.Retry);
      // A null version sets an empty label.
      _firmwareVersionLabel.Text = _context.FirmwareVersion;
    }

    void Page3fSetup_WizardBack(object sender, WizardPageEventArgs e)
    {
      // The page before this one in the sheet's list is not the port page, so Back names it.
      e.NewPage = typeof(Page2Connection).Name;
    }

    void Page3fSetup_WizardRetry(object sender, WizardPageEventArgs e)
    {
      e.NewPage = typeof(Page3Setup).Name;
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
    private System.Windows.Forms.Label _firmwareVersionLabel;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page3fSetup));
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this._firmwareVersionLabel = new System.Windows.Forms.Label();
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
      // _firmwareVersionLabel
      // 
      resources.ApplyResources(_firmwareVersionLabel, "_firmwareVersionLabel");
      _firmwareVersionLabel.Name = "_firmwareVersionLabel";
      // 
      // Page3fSetup
      // 
      Controls.Add(_firmwareVersionLabel);
      Controls.Add(label2);
      Controls.Add(label1);
      Name = "Page3fSetup";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page3fSetup_SetActive);
      WizardBack += new WizardPageEventHandler(Page3fSetup_WizardBack);
      WizardRetry += new WizardPageEventHandler(Page3fSetup_WizardRetry);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.label2, 0);
      Controls.SetChildIndex(this._firmwareVersionLabel, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
